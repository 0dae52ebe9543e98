/*
 * An Image subclass with no members of its own.
 */
using Xamarin.Forms;

namespace Evdevio.Controls
{
    public class ImageFixOrientationDisposingIos : Image
    {
    }
}
