using System.Windows.Forms;

namespace Daldevel.IdentityModel
{
    /// <summary>A sign-in window shown modally; OK once the sign-in reached its end.</summary>
    public interface IAuthenticationDialog
    {
        DialogResult ShowDialog();
    }
}
