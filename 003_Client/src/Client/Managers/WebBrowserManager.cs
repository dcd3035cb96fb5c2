using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The embedded web browser's log-in help: fills the page's user name, domain, password and one-time code fields
    /// (the controls named in the entry, else the page's password field and the text field before it), runs the
    /// entry's script and submits the form.
    /// </summary>
    public static class WebBrowserManager
    {
        /// <summary>The address typed in a web entry's URL field: its first line, trimmed.</summary>
        public static string ExtractUrl(string text)
        {
            return (text ?? string.Empty).Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim())
                .FirstOrDefault(line => line.Length > 0) ?? string.Empty;
        }

        /// <summary>
        /// Fills the loaded page's log-in form; submits it unless it was submitted already (a page reloaded after a
        /// failed log-in is filled, not submitted again).
        /// </summary>
        public static void FillAutoLogin(Client.Controls.WebView webView, IWebConnection connection, bool alreadySubmitted, out bool submitted)
        {
            submitted = false;
            if (webView == null || connection == null)
                return;

            string script = BuildAutoLoginScript(connection, !alreadySubmitted);
            webView.EvaluateJavaScript(script);
            submitted = !alreadySubmitted;
        }

        internal static string BuildAutoLoginScript(IWebConnection connection, bool submit)
        {
            string otp = string.Empty;
            if (!string.IsNullOrEmpty(connection.OTPKey))
            {
                OTPResult result = OtpHelper.Generate(connection);
                if (result != null && result.Status == OTPResultStatus.Success)
                    otp = result.Code;
            }

            var values = new Dictionary<string, string>
            {
                ["form"] = connection.FormId ?? string.Empty,
                ["userControl"] = connection.UserNameControlId ?? string.Empty,
                ["domainControl"] = connection.DomainControlId ?? string.Empty,
                ["passwordControl"] = connection.PasswordControlId ?? string.Empty,
                ["otpControl"] = connection.OTPControlId ?? string.Empty,
                ["submitControl"] = connection.SubmitControlId ?? string.Empty,
                ["user"] = connection.WebBrowserUserName ?? string.Empty,
                ["domain"] = connection.WebBrowserDomain ?? string.Empty,
                ["password"] = connection.WebBrowserPassword ?? string.Empty,
                ["otp"] = otp,
            };

            var script = new StringBuilder();
            script.Append("(function(){var v=").Append(JsonConvert.SerializeObject(values)).Append(";");
            script.Append(@"
function find(id){ if(!id) return null; return document.getElementById(id) || document.getElementsByName(id)[0] || null; }
function set(e,value){ if(!e||value==='') return; e.focus(); e.value=value;
  e.dispatchEvent(new Event('input',{bubbles:true})); e.dispatchEvent(new Event('change',{bubbles:true})); }
var form=find(v.form);
var password=find(v.passwordControl) || (form||document).querySelector('input[type=password]');
var user=find(v.userControl);
if(!user && password){ var inputs=Array.prototype.slice.call((password.form||document).querySelectorAll('input'));
  var i=inputs.indexOf(password); for(var j=i-1;j>=0;j--){ var t=(inputs[j].type||'text').toLowerCase();
    if(t==='text'||t==='email'||t==='tel'){ user=inputs[j]; break; } } }
set(user,v.user); set(find(v.domainControl),v.domain); set(password,v.password); set(find(v.otpControl),v.otp);
");
            if (!string.IsNullOrEmpty(connection.CustomJavaScript))
                script.Append("try{").Append(connection.CustomJavaScript).Append("\n}catch(e){}\n");

            if (submit)
            {
                script.Append(@"
var button=find(v.submitControl);
if(button){ button.click(); }
else { var f=form||(password&&password.form); if(f){ var s=f.querySelector('[type=submit]'); if(s) s.click(); else f.submit(); } }
");
            }

            script.Append("})();");
            return script.ToString();
        }
    }
}
