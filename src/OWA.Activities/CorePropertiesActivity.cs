/*
 * Writes document metadata held on a workflow activity into the core properties of a package.
 * Sixteen dependency properties hold the values, and each one appears in the designer under a
 * single shared category, with reads and writes going through GetValue and SetValue. When the
 * activity runs, Execute obtains the package from the base class and copies across only the values
 * that are set: strings must be non-null and non-empty, and dates must have a value. Anything
 * unset leaves the package's existing property unchanged, and the base class Execute then decides
 * the returned status.
 */
using System;
using System.ComponentModel;
using System.IO.Packaging;
using System.Workflow.ComponentModel;

namespace OWA.Activities
{
	/// <summary>
	/// Deriving from AbstractPackageActivity supplies GetPackage, which Execute relies on to reach
	/// the package being edited.
	/// </summary>
	public class CorePropertiesActivity : AbstractPackageActivity
	{
		#region Fields

		/// <summary>
		/// Each registration ties a name to a value type and to this owner type, and the name
		/// matches the wrapper property below so that binding and designer serialization find the
		/// stored value.
		/// </summary>
		public static DependencyProperty CategoryProperty = DependencyProperty.Register("Category", typeof(String), typeof(CorePropertiesActivity));
		public static DependencyProperty ContentStatusProperty = DependencyProperty.Register("ContentStatus", typeof(String), typeof(CorePropertiesActivity));
		public static DependencyProperty ContentTypeProperty = DependencyProperty.Register("ContentType", typeof(String), typeof(CorePropertiesActivity));
		/// <summary>
		/// Dates are registered as DateTime? rather than DateTime so that a missing date can be
		/// told apart from a real one, and Execute tests HasValue on it.
		/// </summary>
		public static DependencyProperty CreatedProperty = DependencyProperty.Register("Created", typeof(DateTime?), typeof(CorePropertiesActivity));
		public static DependencyProperty CreatorProperty = DependencyProperty.Register("Creator", typeof(String), typeof(CorePropertiesActivity));
		public static DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(String), typeof(CorePropertiesActivity));
		public static DependencyProperty IdentifierProperty = DependencyProperty.Register("Identifier", typeof(String), typeof(CorePropertiesActivity));
		public static DependencyProperty KeywordsProperty = DependencyProperty.Register("Keywords", typeof(String), typeof(CorePropertiesActivity));
		public static DependencyProperty LanguageProperty = DependencyProperty.Register("Language", typeof(String), typeof(CorePropertiesActivity));
		public static DependencyProperty LastModifiedByProperty = DependencyProperty.Register("LastModifiedBy", typeof(String), typeof(CorePropertiesActivity));
		public static DependencyProperty LastPrintedProperty = DependencyProperty.Register("LastPrinted", typeof(DateTime?), typeof(CorePropertiesActivity));
		public static DependencyProperty ModifiedProperty = DependencyProperty.Register("Modified", typeof(DateTime?), typeof(CorePropertiesActivity));
		public static DependencyProperty RevisionProperty = DependencyProperty.Register("Revision", typeof(String), typeof(CorePropertiesActivity));
		public static DependencyProperty SubjectProperty = DependencyProperty.Register("Subject", typeof(String), typeof(CorePropertiesActivity));
		public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(String), typeof(CorePropertiesActivity));
		public static DependencyProperty VersionProperty = DependencyProperty.Register("Version", typeof(String), typeof(CorePropertiesActivity));

		#endregion
		#region Properties

		/// <summary>
		/// All sixteen wrappers share the Document Properties category, so the designer groups them
		/// together, and Visible serialization makes the designer persist a value assigned at
		/// design time.
		/// </summary>
		[Category("Document Properties")]
		[Browsable(true)]
		[Description("The category of the document.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public String Category
		{
			// The getter casts the stored object straight to String, and the setter accepts any
			// value, including null or empty, leaving Execute to decide whether it counts.
			get { return (String)GetValue(CategoryProperty); }
			set { SetValue(CategoryProperty, value); }
		}

		[Category("Document Properties")]
		[Browsable(true)]
		[Description("The status of the document.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public String ContentStatus
		{
			get { return (String)GetValue(ContentStatusProperty); }
			set { SetValue(ContentStatusProperty, value); }
		}

		[Category("Document Properties")]
		[Browsable(true)]
		[Description("The content type of the document.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public String ContentType
		{
			get { return (String)GetValue(ContentTypeProperty); }
			set { SetValue(ContentTypeProperty, value); }
		}

		/// <summary>
		/// Created is nullable, so a null Created keeps the package's own creation date when
		/// Execute runs.
		/// </summary>
		[Category("Document Properties")]
		[Browsable(true)]
		[Description("The date the document was created.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public DateTime? Created
		{
			get { return (DateTime?)GetValue(CreatedProperty); }
			set { SetValue(CreatedProperty, value); }
		}

		[Category("Document Properties")]
		[Browsable(true)]
		[Description("The one who created the document.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public String Creator
		{
			get { return (String)GetValue(CreatorProperty); }
			set { SetValue(CreatorProperty, value); }
		}

		[Category("Document Properties")]
		[Browsable(true)]
		[Description("A text describing the document content.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public String Description
		{
			get { return (String)GetValue(DescriptionProperty); }
			set { SetValue(DescriptionProperty, value); }
		}

		[Category("Document Properties")]
		[Browsable(true)]
		[Description("A unique identifier for the document.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public String Identifier
		{
			get { return (String)GetValue(IdentifierProperty); }
			set { SetValue(IdentifierProperty, value); }
		}

		[Category("Document Properties")]
		[Browsable(true)]
		[Description("A set of keywords describing the document content.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public String Keywords
		{
			get { return (String)GetValue(KeywordsProperty); }
			set { SetValue(KeywordsProperty, value); }
		}

		[Category("Document Properties")]
		[Browsable(true)]
		[Description("The language the document is in.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public String Language
		{
			get { return (String)GetValue(LanguageProperty); }
			set { SetValue(LanguageProperty, value); }
		}

		[Category("Document Properties")]
		[Browsable(true)]
		[Description("The one who last modified the document.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public String LastModifiedBy
		{
			get { return (String)GetValue(LastModifiedByProperty); }
			set { SetValue(LastModifiedByProperty, value); }
		}

		[Category("Document Properties")]
		[Browsable(true)]
		[Description("The date of the last time that the document was printed.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public DateTime? LastPrinted
		{
			get { return (DateTime?)GetValue(LastPrintedProperty); }
			set { SetValue(LastPrintedProperty, value); }
		}

		/// <summary>
		/// A null Modified is skipped, so the package's last-modified date is not touched unless a
		/// value is supplied here.
		/// </summary>
		[Category("Document Properties")]
		[Browsable(true)]
		[Description("The date of the last time the document was modified.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public DateTime? Modified
		{
			get { return (DateTime?)GetValue(ModifiedProperty); }
			set { SetValue(ModifiedProperty, value); }
		}

		[Category("Document Properties")]
		[Browsable(true)]
		[Description("The document revision number.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public String Revision
		{
			get { return (String)GetValue(RevisionProperty); }
			set { SetValue(RevisionProperty, value); }
		}

		[Category("Document Properties")]
		[Browsable(true)]
		[Description("What subject the document is about.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public String Subject
		{
			get { return (String)GetValue(SubjectProperty); }
			set { SetValue(SubjectProperty, value); }
		}
		[Category("Document Properties")]
		[Browsable(true)]
		[Description("The title of the document.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public String Title
		{
			get { return (String)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		[Category("Document Properties")]
		[Browsable(true)]
		[Description("The title of the document.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public String Version
		{
			get { return (String)GetValue(VersionProperty); }
			set { SetValue(VersionProperty, value); }
		}

		#endregion
		#region Methods

		/// <summary>
		/// Copies each set value onto package.PackageProperties in a fixed order, with one
		/// independent check per property, so a missing value never blocks the rest. Because values
		/// are only ever assigned and never cleared, running the activity can add or overwrite
		/// metadata but cannot remove it.
		/// </summary>
		protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
		{
			// The package comes from the base class, and every assignment below goes through its
			// PackageProperties, so the changes apply to whatever package the base class returns.
			Package package = GetPackage();

			String category = Category;
			// An empty string counts as unset: with Category = "" the package's existing category
			// stays as it was, so this activity cannot blank out a property.
			if (!String.IsNullOrEmpty(category))
			{
				package.PackageProperties.Category = category;
			}

			String contentStatus = ContentStatus;
			if (!String.IsNullOrEmpty(contentStatus))
			{
				package.PackageProperties.ContentStatus = contentStatus;
			}

			String contentType = ContentType;
			if (!String.IsNullOrEmpty(contentType))
			{
				package.PackageProperties.ContentType = contentType;
			}

			DateTime? created = Created;
			// Date values are tested with HasValue instead of IsNullOrEmpty: a null Created skips
			// the assignment, while any DateTime, even DateTime.MinValue, is written.
			if (created.HasValue)
			{
				package.PackageProperties.Created = created;
			}

			String creator = Creator;
			if (!String.IsNullOrEmpty(creator))
			{
				package.PackageProperties.Creator = creator;
			}

			String description = Description;
			if (!String.IsNullOrEmpty(description))
			{
				package.PackageProperties.Description = description;
			}

			String identifier = Identifier;
			if (!String.IsNullOrEmpty(identifier))
			{
				package.PackageProperties.Identifier = identifier;
			}

			String keywords = Keywords;
			if (!String.IsNullOrEmpty(keywords))
			{
				package.PackageProperties.Keywords = keywords;
			}

			String language = Language;
			if (!String.IsNullOrEmpty(language))
			{
				package.PackageProperties.Language = language;
			}

			String lastModifiedBy = LastModifiedBy;
			if (!String.IsNullOrEmpty(lastModifiedBy))
			{
				package.PackageProperties.LastModifiedBy = lastModifiedBy;
			}

			// LastPrinted follows the same rule: it is set only when a date is present, so a null
			// leaves any print date already recorded in the package.
			DateTime? lastPrinted = LastPrinted;
			if (lastPrinted.HasValue)
			{
				package.PackageProperties.LastPrinted = lastPrinted;
			}

			DateTime? modified = Modified;
			if (modified.HasValue)
			{
				package.PackageProperties.Modified = modified;
			}

			String revision = Revision;
			if (!String.IsNullOrEmpty(revision))
			{
				package.PackageProperties.Revision = revision;
			}

			String subject = Subject;
			if (!String.IsNullOrEmpty(subject))
			{
				package.PackageProperties.Subject = subject;
			}

			String title = Title;
			if (!String.IsNullOrEmpty(title))
			{
				package.PackageProperties.Title = title;
			}

			String version = Version;
			if (!String.IsNullOrEmpty(version))
			{
				package.PackageProperties.Version = version;
			}

			// The status comes from the base Execute rather than a fixed Closed, unlike
			// EmbedCustomXmlActivity and SignPackageActivity, which return Closed themselves.
			return base.Execute(executionContext);
		}

		#endregion
	}
}
