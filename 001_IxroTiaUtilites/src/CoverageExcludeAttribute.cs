using System;

namespace IxroTia.Utilites
{
	//	Code Coverage
	[AttributeUsage(AttributeTargets.All)]
	public class CoverageExcludeAttribute : Attribute { }
}
