/*
 * Wraps the server's login service as a SOAP client. Login sends the user name, password and
 * persistent-cookie flag and returns the server's yes-or-no answer, and Logout ends the sign-in.
 * The constructor sets a default address, which callers may replace through Url before calling.
 */
using System.Windows.Browser.Net;

namespace SilverlightProviderDemo
{
    /// <summary>
    /// A custom proxy for the Authentication web service. 
    /// </summary>
    public class AuthenticationProxy : SoapHttpClientProtocol
    {
        public AuthenticationProxy()
        {
            this.Url = @"http://localhost:55000/Authentication_JSON_AppService.axd";
        }
        #region WebMethods

        public bool Login(string username, string password, bool isPersistent)
        {
            object[] results = base.Invoke("Login",
                new ServiceParameter[] {
                    new ServiceParameter("userName", username),
                    new ServiceParameter("password", password),
                    new ServiceParameter("createPersistentCookie", isPersistent) },
                typeof(bool));
            // The reply arrives as an object array whose first element holds the boolean that
            // typeof(bool) asked for.
            return ((bool)(results[0]));
        }

        /// <summary>
        /// Ends the sign-in that the authentication cookie holds.
        /// </summary>
        public void Logout()
        {
            base.Invoke("Logout", new ServiceParameter[0], typeof(object));
        }
        #endregion // WebMethods
    }
}
