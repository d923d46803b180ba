/*
 * Bundles three strings (product, item and information) into one payload. The constructor stores
 * each argument unchanged.
 */
namespace ELeetX.Core.Events
{
    public class WindowNotifyArgs
    {
        public string product { get; set; }
        public string item { get; set; }
        public string information { get; set; }

        public WindowNotifyArgs(string product, string item, string information)
        {
            this.product = product;
            this.item = item;
            this.information = information;
        }
    }
}
