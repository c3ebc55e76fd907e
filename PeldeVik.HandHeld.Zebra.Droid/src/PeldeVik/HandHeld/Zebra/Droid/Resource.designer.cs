#pragma warning disable 1591

namespace PeldeVik.HandHeld.Zebra.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Layout
		{
			// aapt resource value: 0x7F0B0087
			public const int Tabbar = 2131427463;
			// aapt resource value: 0x7F0B0088
			public const int Toolbar = 2131427464;

			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Layout()
			{
			}
		}
	}
}
#pragma warning restore 1591
