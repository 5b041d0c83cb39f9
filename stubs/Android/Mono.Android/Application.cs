// Stand-in for Mono.Android's Android.App.Application, which is not served here.
namespace Android.App
{
    public class Application : Content.ContextWrapper
    {
        private static Content.Context context;

        /// <summary>The application's context, made on first use.</summary>
        public static Content.Context Context
        {
            get { return context ?? (context = new Application()); }
            set { context = value; }
        }
    }
}
