using System.Threading.Tasks;

namespace PelnoTra.Interfaces
{
    public interface ILoginManager
    {
        /// <summary>
        /// Both defaults apply when omitted: wait for refresh, and no animation.
        /// </summary>
        Task ShowMainPage(bool WaitForRefresh = true);

        Task<bool> ShowLoginPage(bool animate = false);
    }
}
