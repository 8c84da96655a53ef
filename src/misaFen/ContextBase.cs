/*
 * Gives each subclass one settable ContextHelper, which the formatters and list services share.
 */
namespace misaFen
{
    class ContextBase
    {
        public ContextHelper context { get; set; }
    }
}
