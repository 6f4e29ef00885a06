using FutureMailAPI.Data;
using FutureMailAPI.Models;
using FutureMailAPI.Helpers;
using Microsoft.EntityFrameworkCore;

namespace FutureMailAPI.Services
{
    /// <summary>
    /// 数据初始化服务接口
    /// </summary>
    public interface IInitializationService
    {
        /// <summary>
        /// 初始化基础数据
        /// </summary>
        Task InitializeAsync();
    }
}
