namespace FutureMailAPI.DTOs
{
    /// <summary>
    /// 统一API响应
    /// </summary>
    public class ApiResponse<T>
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// 响应数据
        /// </summary>
        public T? Data { get; set; }

        public ApiResponse()
        {
        }

        /// <summary>
        /// The status is HTTP-style and is not kept; a business code of 0 means success.
        /// </summary>
        public ApiResponse(int status, string message, int code, T? data = default)
        {
            Success = code == 0;
            Message = message;
            Data = data;
        }

        public static ApiResponse<T> SuccessResult(T data, string message = "操作成功")
        {
            return new ApiResponse<T> { Success = true, Message = message, Data = data };
        }

        public static ApiResponse<T> ErrorResult(string message)
        {
            return new ApiResponse<T> { Success = false, Message = message };
        }
    }

    /// <summary>
    /// 分页响应
    /// </summary>
    public class PagedResponse<T>
    {
        /// <summary>
        /// 当前页数据
        /// </summary>
        public List<T> Items { get; set; }

        /// <summary>
        /// 页码（从1开始）
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 每页大小
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 总数
        /// </summary>
        public int TotalCount { get; set; }

        public PagedResponse(List<T> items, int pageIndex, int pageSize, int totalCount)
        {
            Items = items;
            PageIndex = pageIndex;
            PageSize = pageSize;
            TotalCount = totalCount;
        }
    }
}
