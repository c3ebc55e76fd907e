// Stand-in for Xam.Plugin.Media (not served here): the cross-platform entry point that the app
// registers in its container. The app calls no member of it, so it has none; there is no camera.
using System;

namespace Plugin.Media.Abstractions
{
    public interface IMedia { }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        private static readonly Lazy<IMedia> _current = new Lazy<IMedia>(() => new MediaImplementation());
        public static IMedia Current => _current.Value;
    }

    public class MediaImplementation : IMedia { }
}
