/*
 * Declares App with a static Initialize method whose body is empty.
 */
using ObbeRio.Model.Data;
using ObbeRio.Util;
using Xamarin.Forms;

namespace ObbeRio
{
    public class App
    {
        public static void Initialize()
        {
        }
    }
}
