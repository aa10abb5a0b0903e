/*
 * Holds a username and password and derives from them URL-encoded forms and an HTTP Basic
 * Authorization header value.
 */
using System;
using System.Text;
using System.Web;

namespace ObbeRio.Model.Users
{
    public class HsUser
    {
        public string Username { get; set; }
        public string Password { get; set; }

        public string EncodedUsername { get { return HttpUtility.UrlEncode(Username); } }
        public string EncodedPassword { get { return HttpUtility.UrlEncode(Password); } }
        public string AuthorizationString 
        { 
            get 
                { 
                    // Uses the raw user:password pair, not the URL-encoded one, as UTF-8 bytes in
                    // Base64, e.g. user a with password b gives Basic YTpi.
                    string authString = Username + ":" + Password;
                    return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(authString));
                } 
        }

        public HsUser( string username, string password )
        {
            Username = username ?? throw new ArgumentNullException(nameof(username));
            Password = password ?? throw new ArgumentNullException(nameof(password));
        }
    }
}
