#pragma warning disable 1591

namespace Belbeza {
	
	
	/// <summary>
	///  Fake class to work around issue where XA0101 is raised 
	///                     when no android resources are included in the project.
	///             
	/// </summary>
	public partial class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
	}
}
#pragma warning restore 1591
