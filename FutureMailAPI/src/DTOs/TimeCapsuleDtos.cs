using System.ComponentModel.DataAnnotations;

namespace FutureMailAPI.DTOs
{
    /// <summary>
    /// 时间胶囊创建DTO
    /// </summary>
    public class TimeCapsuleCreateDto
    {
        /// <summary>
        /// 邮件ID
        /// </summary>
        [Required(ErrorMessage = "邮件ID是必填项")]
        public int SentMailId { get; set; }

        /// <summary>
        /// X坐标
        /// </summary>
        public double PositionX { get; set; } = 0;

        /// <summary>
        /// Y坐标
        /// </summary>
        public double PositionY { get; set; } = 0;

        /// <summary>
        /// Z坐标
        /// </summary>
        public double PositionZ { get; set; } = 0;

        /// <summary>
        /// 胶囊大小
        /// </summary>
        [Range(0.1, 5.0, ErrorMessage = "胶囊大小必须在0.1-5.0之间")]
        public double Size { get; set; } = 1.0;

        /// <summary>
        /// 颜色代码
        /// </summary>
        [StringLength(20, ErrorMessage = "颜色代码长度不能超过20个字符")]
        public string? Color { get; set; }

        /// <summary>
        /// 透明度
        /// </summary>
        [Range(0.1, 1.0, ErrorMessage = "透明度必须在0.1-1.0之间")]
        public double Opacity { get; set; } = 1.0;

        /// <summary>
        /// 旋转角度
        /// </summary>
        [Range(0, 360, ErrorMessage = "旋转角度必须在0-360度之间")]
        public double Rotation { get; set; } = 0;

        /// <summary>
        /// 胶囊类型
        /// </summary>
        [Range(0, 2, ErrorMessage = "胶囊类型必须是0、1或2")]
        public int Type { get; set; } = 0;
    }

    /// <summary>
    /// 时间胶囊更新DTO
    /// </summary>
    public class TimeCapsuleUpdateDto
    {
        /// <summary>
        /// X坐标
        /// </summary>
        public double? PositionX { get; set; }

        /// <summary>
        /// Y坐标
        /// </summary>
        public double? PositionY { get; set; }

        /// <summary>
        /// Z坐标
        /// </summary>
        public double? PositionZ { get; set; }

        /// <summary>
        /// 胶囊大小
        /// </summary>
        [Range(0.1, 5.0, ErrorMessage = "胶囊大小必须在0.1-5.0之间")]
        public double? Size { get; set; }

        /// <summary>
        /// 颜色代码
        /// </summary>
        [StringLength(20, ErrorMessage = "颜色代码长度不能超过20个字符")]
        public string? Color { get; set; }

        /// <summary>
        /// 透明度
        /// </summary>
        [Range(0.1, 1.0, ErrorMessage = "透明度必须在0.1-1.0之间")]
        public double? Opacity { get; set; }

        /// <summary>
        /// 旋转角度
        /// </summary>
        [Range(0, 360, ErrorMessage = "旋转角度必须在0-360度之间")]
        public double? Rotation { get; set; }
    }

    /// <summary>
    /// 时间胶囊样式更新DTO
    /// </summary>
    public class TimeCapsuleStyleUpdateDto
    {
        /// <summary>
        /// 发光强度
        /// </summary>
        [Range(0.0, 1.0, ErrorMessage = "发光强度必须在0.0-1.0之间")]
        public double? GlowIntensity { get; set; }

        /// <summary>
        /// 样式
        /// </summary>
        [Required(ErrorMessage = "样式是必填项")]
        [StringLength(50, ErrorMessage = "样式长度不能超过50个字符")]
        public string Style { get; set; } = string.Empty;
    }

    /// <summary>
    /// 时间胶囊响应DTO
    /// </summary>
    public class TimeCapsuleResponseDto
    {
        /// <summary>
        /// 胶囊ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// 邮件ID
        /// </summary>
        public int SentMailId { get; set; }

        /// <summary>
        /// 邮件标题
        /// </summary>
        public string MailTitle { get; set; } = string.Empty;

        /// <summary>
        /// X坐标
        /// </summary>
        public double PositionX { get; set; }

        /// <summary>
        /// Y坐标
        /// </summary>
        public double PositionY { get; set; }

        /// <summary>
        /// Z坐标
        /// </summary>
        public double PositionZ { get; set; }

        /// <summary>
        /// 胶囊大小
        /// </summary>
        public double Size { get; set; }

        /// <summary>
        /// 颜色代码
        /// </summary>
        public string Color { get; set; } = string.Empty;

        /// <summary>
        /// 透明度
        /// </summary>
        public double Opacity { get; set; }

        /// <summary>
        /// 旋转角度
        /// </summary>
        public double Rotation { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 状态文本
        /// </summary>
        public string StatusText { get; set; } = string.Empty;

        /// <summary>
        /// 类型
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 类型文本
        /// </summary>
        public string TypeText { get; set; } = string.Empty;

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 投递时间
        /// </summary>
        public DateTime DeliveryTime { get; set; }

        /// <summary>
        /// 距离投递天数
        /// </summary>
        public int DaysUntilDelivery { get; set; }

        /// <summary>
        /// 距离当前的3D距离
        /// </summary>
        public double DistanceFromNow { get; set; }
    }

    /// <summary>
    /// 时间胶囊视图响应DTO
    /// </summary>
    public class TimeCapsuleViewResponseDto
    {
        /// <summary>
        /// 胶囊列表
        /// </summary>
        public List<TimeCapsuleViewDto> Capsules { get; set; } = new();

        /// <summary>
        /// 场景类型
        /// </summary>
        public string Scene { get; set; } = "SPACE";

        /// <summary>
        /// 背景设置
        /// </summary>
        public string Background { get; set; } = string.Empty;
    }

    /// <summary>
    /// 时间胶囊视图DTO
    /// </summary>
    public class TimeCapsuleViewDto
    {
        /// <summary>
        /// 胶囊ID
        /// </summary>
        public int CapsuleId { get; set; }

        /// <summary>
        /// 邮件ID
        /// </summary>
        public int MailId { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime SendTime { get; set; }

        /// <summary>
        /// 投递时间
        /// </summary>
        public DateTime DeliveryTime { get; set; }

        /// <summary>
        /// 进度百分比
        /// </summary>
        public double Progress { get; set; }

        /// <summary>
        /// 位置
        /// </summary>
        public TimeCapsulePosition Position { get; set; } = new();

        /// <summary>
        /// 样式
        /// </summary>
        public string Style { get; set; } = string.Empty;

        /// <summary>
        /// 发光强度
        /// </summary>
        public double GlowIntensity { get; set; }
    }

    /// <summary>
    /// 时间胶囊位置DTO
    /// </summary>
    public class TimeCapsulePosition
    {
        /// <summary>
        /// X坐标
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Y坐标
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Z坐标
        /// </summary>
        public double Z { get; set; }
    }

    /// <summary>
    /// 时间胶囊列表查询DTO
    /// </summary>
    public class TimeCapsuleListQueryDto
    {
        public int PageIndex { get; set; } = 1;
        public int PageSize { get; set; } = 10;
        public int? Status { get; set; }
        public int? Type { get; set; }

        /// <summary>
        /// 仅 false 时排除投递时间已过的胶囊
        /// </summary>
        public bool? IncludeExpired { get; set; }
    }
}
