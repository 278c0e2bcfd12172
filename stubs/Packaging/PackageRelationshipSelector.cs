// Working replacement for WindowsBase's System.IO.Packaging.PackageRelationshipSelector, whose members all throw
// NotImplementedException in Mono. Compiled into OWA.Activities, where it takes the place of WindowsBase's class
// (warning CS0436). Only the members that SignPackageActivity and PackageDigitalSignatureManager call.
using System.Collections.Generic;

namespace System.IO.Packaging
{
	internal class PackageRelationshipSelector
	{
		#region Fields

		private readonly PackageRelationshipSelectorType _selectorType;
		private readonly String _selectionCriteria;

		#endregion
		#region Constructors

		public PackageRelationshipSelector(Uri sourceUri, PackageRelationshipSelectorType selectorType, String selectionCriteria)
		{
			SourceUri = sourceUri;
			_selectorType = selectorType;
			_selectionCriteria = selectionCriteria;
		}

		#endregion
		#region Properties

		public Uri SourceUri { get; private set; }

		#endregion
		#region Methods

		// the relationships of the source (the package itself when SourceUri is "/") with the Id or type selected
		public List<PackageRelationship> Select(Package package)
		{
			List<PackageRelationship> result = new List<PackageRelationship>();
			PackageRelationshipCollection relationships = (SourceUri.OriginalString == "/") ? package.GetRelationships() : package.GetPart(SourceUri).GetRelationships();
			foreach (PackageRelationship relationship in relationships)
			{
				String value = (_selectorType == PackageRelationshipSelectorType.Id) ? relationship.Id : relationship.RelationshipType;
				if (value == _selectionCriteria)
				{
					result.Add(relationship);
				}
			}
			return result;
		}

		#endregion
	}
}
