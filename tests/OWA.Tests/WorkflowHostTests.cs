/*
 * Tests the rules around package activities and their scopes. One test checks that running a
 * workflow binds a package activity's Package to its parent scope. Another checks that the scope
 * only takes package activities, both in the designer and through a runtime workflow change. A
 * third checks that validation requires Package to be set or bound. Workflows are built and run
 * through the TestWorkflow helpers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using OWA.Activities;
using Xunit;

namespace OWA.Tests
{
    public class WorkflowHostTests
    {
        // adds ToAdd to the running scope through a workflow change
        private class ChangingActivity : AbstractPackageActivity
        {
            /// <summary>
            /// The activity this test activity tries to insert into the scope named "scope" at run
            /// time.
            /// </summary>
            public Activity ToAdd;

            protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
            {
                // Parent.Parent goes from this activity through its scope to the workflow root,
                // which WorkflowChanges is built from.
                WorkflowChanges changes = new WorkflowChanges(Parent.Parent);
                ((CompositeActivity)changes.TransientWorkflow.GetActivityByName("scope")).Activities.Add(ToAdd);
                // Applying the change runs the scope's checks, so a refused child throws out of
                // Execute.
                ApplyWorkflowChanges(changes);
                return ActivityExecutionStatus.Closed;
            }
        }

        [Fact]
        public void Designer_BindsAPackageActivityToItsScope()
        {
            CorePropertiesActivity activity = new CorePropertiesActivity();
            TestWorkflow.Run(TestWorkflow.CreateDocument(), activity);
            // Package is bound rather than assigned directly, and the bound value is the scope's
            // own Package instance.
            Assert.True(activity.IsBindingSet(AbstractPackageActivity.PackageProperty));
            Assert.Same(((PackageScope)activity.Parent).Package, activity.Package);
        }

        [Fact]
        public void PackageScope_TakesOnlyPackageActivities()
        {
            SequenceDesigner designer = (SequenceDesigner)TypeDescriptor.CreateDesigner(new FileSystemPackageScope(), typeof(IDesigner));
            Assert.True(designer.CanInsertActivities(null, new ReadOnlyCollection<Activity>(new Activity[] { new MarkAsFinalActivity() })));
            // One plain Activity in the batch is enough to refuse the whole insertion.
            Assert.False(designer.CanInsertActivities(null, new ReadOnlyCollection<Activity>(new Activity[] { new MarkAsFinalActivity(), new Activity() })));

            Activity other = new Activity();
            // Assert.Throws needs exactly System.Exception here, not a subclass.
            Exception refused = Assert.Throws<Exception>(() => TestWorkflow.Run(TestWorkflow.CreateDocument(), new ChangingActivity { ToAdd = other }));
            Assert.Equal("Only AbstractPackageActivity children allowed", refused.Message);
            // The refused activity must not end up with a parent.
            Assert.Null(other.Parent);
        }

        [Fact]
        public void Validation_RequiresThePackageToBeSetOrBound()
        {
            string path = TestWorkflow.CreateDocument();
            // Under "Children", the child's missing Package makes validation fail. The first error
            // reported is the one checked.
            WorkflowValidationFailedException failed = Assert.Throws<WorkflowValidationFailedException>(() => TestWorkflow.Start(path, "Children", new Activity[] { new MarkAsFinalActivity() }));
            Assert.Equal("The Package property is required to be specified for the activity to function normally.", failed.Errors[0].ErrorText);
            // The same child under "Dropped" must start without a validation failure.
            TestWorkflow.Start(path, "Dropped", new Activity[] { new MarkAsFinalActivity() });
        }
    }
}
