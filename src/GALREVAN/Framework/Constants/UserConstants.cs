namespace GALREVAN.Framework.Constants.Constants
{
    public static class UserConstants
    {
        /// <summary>
        /// The administrator, who is the actor when no actor is given.
        /// </summary>
        public static readonly Guid AdministratorId = new Guid("00000000-0000-0000-0000-000000000002");
    }
}
