using System;
using System.IO;
using System.Net;
using System.Windows;
using Station;
using Xunit;

namespace DALTATO.Tests
{
    /// <summary>
    /// The station's site stand-in, in-process on a free loopback port as the web client's proxy. The
    /// app's statics (App, Deployment) are shared, so every test is in this one collection.
    /// </summary>
    public class StationFixture : IDisposable
    {
        public StationSite Site = new StationSite(Path.Combine(AppContext.BaseDirectory, "station.json"));
        public WebProxy Proxy;

        public StationFixture()
        {
            Proxy = new WebProxy("http://127.0.0.1:" + Site.Start(0));
            WebRequest.DefaultWebProxy = Proxy;
        }

        public void Dispose()
        {
            Site.Stop();
        }

        /// <summary>Starts the work, then runs the UI dispatcher until it hands on its result.</summary>
        public static T Wait<T>(Action<Action<T>> start) where T : class
        {
            T result = null;
            start(r => result = r);
            Assert.True(Pump(() => result != null), "no answer in time");
            return result;
        }

        public static bool Pump(Func<bool> done)
        {
            return Deployment.Current.Dispatcher.Run(done, TimeSpan.FromSeconds(10));
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<StationFixture>
    {
    }
}
