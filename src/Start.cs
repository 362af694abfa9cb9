/*
 * Holds one static Istry flag shared by the whole process, false until something sets it.
 */
namespace AppRole
{
    public class Start
    {
        private static bool _istry = false;
        /// <summary>
        /// 是否试用
        /// </summary>
        public static bool Istry
        {
            get { return _istry; }
            set { _istry = value; }
        }
    }
}
