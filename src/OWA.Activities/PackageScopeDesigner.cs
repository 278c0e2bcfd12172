/*
 * Designer that lets only package activities be dropped into a PackageScope.
 */
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel;
using System.Collections.ObjectModel;

namespace OWA.Activities
{
    class PackageScopeDesigner : SequenceDesigner
    {
        /// <summary>
        /// One non-package activity rejects the whole insertion, while an empty selection is
        /// allowed.
        /// </summary>
        public override bool CanInsertActivities(HitTestInfo insertLocation, ReadOnlyCollection<Activity> activitiesToInsert) {
            bool can = true;
            foreach (Activity activity in activitiesToInsert) {
                if (!(activity is AbstractPackageActivity)) {
                    can = false;
                    break;
                }
            }
            return can;
        }
    }    
}
