/*
 * When a package activity sits directly inside a PackageScope and has no Package binding yet,
 * binds its Package property to the scope's Package by the scope's name.
 */
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;

namespace OWA.Activities
{
    class AbstractPackageActivityDesigner : ActivityDesigner
    {
        protected override void Initialize(Activity activity)
        {
            base.Initialize(activity);

            AbstractPackageActivity packageActivity = activity as AbstractPackageActivity;
            // An existing binding is left as it is, so one set by hand is not replaced.
            if ((packageActivity != null) && (!packageActivity.IsBindingSet(AbstractPackageActivity.PackageProperty)))
            {
                PackageScope scope = packageActivity.Parent as PackageScope;
                if (scope != null)
                {
                    packageActivity.SetBinding(AbstractPackageActivity.PackageProperty, new ActivityBind(scope.Name, "Package"));
                }
            }
        }
    }
}
