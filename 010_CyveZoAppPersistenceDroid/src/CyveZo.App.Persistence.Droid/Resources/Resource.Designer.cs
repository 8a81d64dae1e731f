#pragma warning disable 1591

namespace Persistence.Droid {
	
	
	/// <summary>
	///  Wrapper class for the R.java file created by MSBuild.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public Resource() {
		}
		
		public class Attribute {
			
			static Attribute() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class String {
			
			// aapt resource value: 0x7f010000
			public static int library_name = 2130771968;
			
			static String() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
