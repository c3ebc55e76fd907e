// Stand-in for Plugin.Permissions (not served here): the entry point the app registers and the
// activity's hand-on of permission results, which it keeps by permission name.
using System;
using System.Collections.Generic;
using Android.Content.PM;

namespace Plugin.Permissions.Abstractions
{
    public interface IPermissions { }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation : IPermissions
    {
        private static readonly Lazy<PermissionsImplementation> _current = new Lazy<PermissionsImplementation>(() => new PermissionsImplementation());
        private readonly Dictionary<string, Permission> _results = new Dictionary<string, Permission>();

        public static PermissionsImplementation Current => _current.Value;

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
                _results[permissions[i]] = grantResults[i];
        }
    }
}
