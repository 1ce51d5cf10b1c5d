/*
 * Exposes the HTTP API under the api route. A login action exchanges a user name and password for
 * a token from the configured Authority. An authorized action sends an HTML email to the caller.
 * Settings come from the OAuthApi configuration section, and the email sender and metrics are
 * singletons that Startup registers for dependency injection. The post action reads the caller's
 * identity from the bearer token's claims, so it depends on the authentication middleware having
 * run first.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Sector.Login;
using Sector.Net.Models;
using Sector.Notify;
using ShareService.Models;
using ShareService.Services;
using ShareService.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ShareService.Controllers
{
    [Route("api")]
    [ApiController]
    public class DefaultController : ControllerBase
    {
        private OauthApiSettings _authSettings { get; set; }

        private IPrometheusMetrics _metrics;

        private IEmailSender _emailSender;

        public DefaultController(IConfiguration configuration, IPrometheusMetrics metrics, IEmailSender emailSender)
        {
            _metrics = metrics;
            _emailSender = emailSender;

            // The settings are bound anew for every controller instance. Get returns null when the
            // OAuthApi section is absent, and the login action then fails on Authority and answers
            // 401.
            _authSettings = configuration.GetSection("OAuthApi").Get<OauthApiSettings>();
        }


        /// <summary>
        /// Возвращает наш переданный параметр
        /// </summary>
        /// <param name="seed"></param>
        /// <returns></returns>
        [HttpGet("ping/{seed}")]
        public ActionResult<string> Ping(string seed)
        {
            throw new Exception("Ping exception");
        }


        /// <summary>
        /// Авторизация
        /// </summary>
        /// <param name="user"></param>
        /// <returns>Возвращает токен</returns>
        [HttpPost("login")]
        public async Task<ActionResult<string>> LoginAsync([FromBody] UserCredentials user)
        {
            // Any failure, including bad credentials and an unreachable Authority, is turned into
            // the same error string with status 401.
            try
            {
                // A discovery client is built on each request from the Authority and a fixed pair
                // of client credentials.
                LoginDiscovery loginDiscovery = new LoginDiscovery(_authSettings.Authority, "CLIENT_ID_PLACEHOLDER", "CLIENT_SECRET_PLACEHOLDER");
                var  token = await loginDiscovery.RequestPassword(user.UserName, user.Password, "ACCOUNT SHARE");
                return token;

            }
            catch (Exception)
            {
                return Unauthorized("Ошибка авторизации");
            }
            
        }
       

        /// <summary>
        /// Отправка писем
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [Authorize]
        [HttpPost("post")]
        public async Task<ActionResult<string>> PostAsync([FromBody] PackageData data)
        {
            try
            {
                // Every claim of the validated token becomes a type/value pair, and ClaimsData
                // supplies the recipient address and name used below.
                var values = User.Claims.Select(t => KeyValuePair.Create(t.Type, t.Value));
                ClaimsData claims = ClaimsData.Create(values);


                var email = new EmailTemplate(_emailSender, "JoinCard.html");
                // The same embedded template is rendered as the body and also attached as its raw
                // UTF-8 bytes.
                email.AddAttachment("JoinCard.html", UTF8Encoding.UTF8.GetBytes(ResourceLoader.Load("JoinCard.html")), "text/html");
                await email.SendEmailAsync(claims.Email, claims.Name, "Hello");                                

                // The counters move only after SendEmailAsync completes without throwing. A
                // failure skips them and counts in the fail counter instead.
                _metrics.EmailToSupportInc();
                _metrics.EmailToUserInc();

                return "hello";
            }
            catch(Exception ex)
            {
                // On failure the exception message, without the stack trace, is returned to the
                // client with status 500.
                Console.WriteLine(ex.ToString());
                _metrics.EmailFailInc();
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }    
        }
    }
}
