/*
 * Validator that returns the base activity validation errors and adds no checks of its own.
 */
using System.Workflow.ComponentModel.Compiler;

namespace OWA.Activities
{
    class SignPackageActivityValidator : ActivityValidator
    {
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            ValidationErrorCollection errors = base.Validate(manager, obj);
            return errors;
        }
    }
}
