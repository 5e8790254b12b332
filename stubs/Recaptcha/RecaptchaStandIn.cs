// Stand-in for Google reCAPTCHA, which this machine cannot reach. Served by the site itself on
// 127.0.0.1 (Web.config maps recaptcha/api.js and recaptcha/api/siteverify here):
// - api.js is the widget: every element of class g-recaptcha gets a "No soy un robot" check box;
//   ticking it puts a token into the form's g-recaptcha-response field, unticking clears it.
// - siteverify answers as the verify address does, {"success": bool}: true when both the secret
//   and the token sent are non-empty.
using System;
using System.Web;

namespace MIROLIX.Stubs.Recaptcha
{
    public class RecaptchaStandIn : IHttpHandler
    {
        private const string Widget = @"(function () {
    function render() {
        document.querySelectorAll('.g-recaptcha').forEach(function (box) {
            var form = box.closest('form');
            var field = form.querySelector('[name=""g-recaptcha-response""]');
            if (!field) {
                field = document.createElement('input');
                field.type = 'hidden';
                field.name = 'g-recaptcha-response';
                form.appendChild(field);
            }
            var label = document.createElement('label');
            var check = document.createElement('input');
            check.type = 'checkbox';
            check.onchange = function () { field.value = check.checked ? 'standin-' + Math.random().toString(36).slice(2) : ''; };
            label.appendChild(check);
            label.appendChild(document.createTextNode(' No soy un robot'));
            box.appendChild(label);
        });
    }
    if (document.readyState === 'loading') document.addEventListener('DOMContentLoaded', render); else render();
})();";

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            if (context.Request.Path.EndsWith("api.js", StringComparison.OrdinalIgnoreCase))
            {
                context.Response.ContentType = "application/javascript";
                context.Response.Write(Widget);
                return;
            }
            bool success = !string.IsNullOrEmpty(context.Request["secret"]) && !string.IsNullOrEmpty(context.Request["response"]);
            context.Response.ContentType = "application/json";
            context.Response.Write("{\"success\": " + (success ? "true" : "false") + "}");
        }
    }
}
