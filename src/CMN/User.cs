namespace CMN
{
    /// <summary>
    /// A row of the users table. The host program loads Users (e.g. with LoadList) and, after its
    /// own sign-in, sets Current.
    /// </summary>
    public class User : DBItem<User>
    {
        public static User Current = null;
        public static List_t Users = new List_t();

        public string Name
        {
            get { return getString("name"); }
        }

        /// <summary>
        /// The loaded user with that id, or null.
        /// </summary>
        public static User GetUser(uint id)
        {
            foreach (User user in Users)
            {
                if (user.Id == id)
                    return user;
            }
            return null;
        }
    }
}
