/*
 * Registers one Java package prefix with the type manager, along with a converter that maps Java
 * class names in that package to managed types. The converter uses a fixed table of
 * Java-to-managed name pairs and resolves any match through Type.GetType.
 */
using System;
using Android.Runtime;

namespace Java.Interop {
	class __TypeRegistrations {

		static string[] package_com_calratix_bottomsheet_mappings;
		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages (
					new string[]{
						"com/calratix/bottomsheet",
					},
					new Converter<string, Type>[]{
						lookup_com_calratix_bottomsheet_package,
					}
			);
		}

	        static Type Lookup (string[] mappings, string javaType)
	        {
	        	string t = TypeManager.LookupTypeMapping (mappings, javaType);
	        	// A Java name with no entry in the table gives null instead of an exception.
	        	if (t == null)
	        		return null;
	        	return Type.GetType (t);
	        }

		static Type lookup_com_calratix_bottomsheet_package (string klass)
		{
			// The table is built on the first lookup and reused for later calls.
			if (package_com_calratix_bottomsheet_mappings == null) {
				package_com_calratix_bottomsheet_mappings = new string[] {
					"com/calratix/bottomsheet/BottomSheet:Calratix.BottomSheetActions.BottomSheet",
					"com/calratix/bottomsheet/BottomSheet$Builder:Calratix.BottomSheetActions.BottomSheet/Builder",
					"com/calratix/bottomsheet/BottomSheetHelper:Calratix.BottomSheetActions.BottomSheetHelper",
				};
			}
			return Lookup (package_com_calratix_bottomsheet_mappings, klass);
		}
	}
}
