/*
 * Design-time check that reports an error when a package activity's Package has neither a value
 * nor a binding.
 */
using System.Workflow.ComponentModel.Compiler;

namespace OWA.Activities
{
    class AbstractPackageActivityValidator : ActivityValidator
    {
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            ValidationErrorCollection errors = base.Validate(manager, obj);

            AbstractPackageActivity packageActivity = obj as AbstractPackageActivity;
            // A root activity without a parent is not checked.
            if ((packageActivity != null) && (packageActivity.Parent != null))
            {
                // Either a direct value or a binding is enough to pass.
                if ((packageActivity.Package == null) && (!packageActivity.IsBindingSet(AbstractPackageActivity.PackageProperty)))
                {
                    errors.Add(new ValidationError("The Package property is required to be specified for the activity to function normally.", 1));
                }
            }
            return errors;
        }
    }
}
