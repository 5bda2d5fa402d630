using System.Windows;

namespace NationalInstruments.InstrumentFramework.Scope.Resources
{
    /// <summary>
    /// Contains nine grid images used by the Scope instrument plug-in
    /// </summary>
    public class NineGridImages
    {
        /// <summary>Source for the Scope icon which can be used when space is constrained horizontally.</summary>
        public const string scope_24x24Source = "resources/ninegridimages/scope_24x24.xml";
        /// <summary>Source for the Scope icon with information about the instrument.</summary>
        public const string scope_255x100Source = "resources/ninegridimages/scope_255x100.xml";

        /// <summary>
        /// Prevent create instances of this class.
        /// </summary>
        private NineGridImages()
        {
        }

        /// <summary>
        /// Gets the nine grid data for use as a source in a XAML file.
        /// </summary>
        /// <param name="name">The name of the image file resource.</param>
        /// <returns>An object containing the nine grid data of the specified name.</returns>
        public static Core.NineGridData GetResource(string name)
        {
            // A null from FromUri is passed straight back, so callers must allow for a missing
            // nine grid resource.
            var ngd = Core.NineGridData.FromUri(ResourceHelpers.MakeResourceUri(typeof(NineGridImages), name));
            if (ngd == null)
            {
                return null;
            }
            // Both alignments are set to Stretch so the nine grid fills the space its host gives
            // it.
            ngd.HorizontalAlignment = HorizontalAlignment.Stretch;
            ngd.VerticalAlignment = VerticalAlignment.Stretch;
            return ngd;
        }

        /// <summary>Scope icon which can be used when space is constrained horizontally.</summary>
        public static Core.NineGridData scope_24x24 { get { return GetResource(scope_24x24Source); } }

        /// <summary>Scope icon with information about the instrument.</summary>
        public static Core.NineGridData scope_255x100 { get { return GetResource(scope_255x100Source); } }
    }
}
