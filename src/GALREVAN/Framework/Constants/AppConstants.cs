namespace GALREVAN.Framework.Constants.Constants
{
    public static class AppConstants
    {
        /// <summary>
        /// The root application, on whose behalf a message is sent when no application is given.
        /// </summary>
        public static readonly Guid RootAppId = new Guid("00000000-0000-0000-0000-000000000001");
    }
}
