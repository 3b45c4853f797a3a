/*
 * Base for data-access classes: each subclass logs through one shared log4net logger named SYSLOG.
 */
namespace DAL
{
    public class BaseDAL
    {
        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger("SYSLOG");
    }
}
