using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace NationalInstruments.InstrumentFramework.Scope.Resources
{
    /// <summary>
    /// Contains icons used by the Scope instrument plug-in
    /// </summary>
    public class Images
    {
        /// <summary>Source for the partial Scope icon.</summary>
        public const string scope_16x16Source = "resources/images/scope_16x16.png";
        /// <summary>Source for the full Scope icon.</summary>
        public const string scope_32x32Source = "resources/images/scope_32x32.png";

        /// <summary>
        /// Prevent create instances of this class.
        /// </summary>
        private Images()
        {
        }

        /// <summary>
        /// Gets the bitmap image for use as a source in a XAML file.
        /// </summary>
        /// <param name="name">The name of the image file resource.</param>
        public static BitmapImage GetResource(string name)
        {
            // Only an IOException is caught, so a missing resource gives null; other failures
            // still propagate to the caller.
            StreamResourceInfo resource;
            try
            {
                resource = Application.GetResourceStream(ResourceHelpers.MakeResourceUri(typeof(Images), name));
            }
            catch (IOException)
            {
                return null;
            }

            // The image is built from the resource stream and frozen, so the returned bitmap
            // cannot be changed afterward and can be shared across threads.
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = resource.Stream;
            image.EndInit();
            image.Freeze();
            return image;
        }

        /// <summary>Partial Scope icon.</summary>
        public static BitmapImage scope_16x16 { get { return GetResource(scope_16x16Source); } }

        /// <summary>Full Scope icon.</summary>
        public static BitmapImage scope_32x32 { get { return GetResource(scope_32x32Source); } }
    }
}
