/*
 * Holds a single integer property named MyProperty and nothing else.
 */
namespace Evdevio.Models
{
    public class ShimmerFake
    {
        public int MyProperty { get; set; }
    }
}
