/*
 * Declares the application class with debugging turned off; its startup does nothing beyond the
 * base class.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace ObbeRio.Droid
{
    [Application(Debuggable = false)]
    public class HsMobileApp : Application
    {
        /// <summary>
        /// Xamarin.Android needs this constructor to wrap an instance created on the Java side.
        /// </summary>
        protected HsMobileApp(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
        }
    }
}
