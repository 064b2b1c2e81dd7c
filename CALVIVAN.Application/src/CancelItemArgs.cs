/*
 * Pairs an arbitrary item with a settable Cancel flag, both plain auto-properties.
 */
namespace CALVIVAN.Application
{
    public class CancelItemArgs
    {
        public object Item { get; set; }
        public bool Cancel { get; set; }
    }
}
