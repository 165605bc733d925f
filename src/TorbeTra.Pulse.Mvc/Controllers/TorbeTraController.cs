using System.Web.Mvc;

namespace TorbeTra.Pulse.Mvc.Controllers
{
    public class TorbeTraController : Controller
    {
        /// <summary>
        /// "Expired" and "402" both give the licence message; any other id, including null, gives
        /// the generic one.
        /// </summary>
        public ActionResult Error(string id)
        {
            string message = "An error has occurred.";
            switch (id)
            {
                case "Expired":
                case "402":
                    message = "Your Pulse server activation has expired.  Please contact TorbeTra Software to renew your license.";
                    break;
            }

            ViewData["Message"] = message;

            return View("~/Views/TorbeTra/Error.aspx");
        }
    }
}
