/*
 * Answers GET HC/Ping with a small JSON object that reports the service as alive and gives the
 * caller's remote IP address as seen on the connection.
 */
using Microsoft.AspNetCore.Mvc;

namespace ShareService.Controllers
{
    [Route("[controller]")]
    [ApiController]
    public class HCController : Controller
    {
        /// <summary>
        /// just for HealthCheck
        /// </summary>
        /// <returns></returns>
        [HttpGet("[action]")]
        public JsonResult Ping()
        {
            var callerIp = this.HttpContext.Connection.RemoteIpAddress.ToString();
            return Json(new { Result = "Alive", RequestIpAddress = callerIp });
        }
    }
}
