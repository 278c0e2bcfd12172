// Plain stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel, .Activities and .Runtime),
// whose Mono assemblies hold no types. Only the members that OWA, its example and its tests call; written from
// those callers. Workflows run synchronously on the caller's thread.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;

namespace System.Workflow.ComponentModel
{
    public enum ActivityExecutionStatus { Closed }

    public sealed class ActivityExecutionContext
    {
        internal ActivityExecutionContext() { }
    }

    public sealed class DependencyProperty
    {
        private DependencyProperty() { }

        /// <summary>
        /// The name and the two types are ignored here, so a property is told apart only by its
        /// instance, unlike WF, which records them on the DependencyProperty it registers.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            return new DependencyProperty();
        }
    }

    public sealed class ActivityBind
    {
        private readonly string name;
        private readonly string path;

        public ActivityBind(string name, string path)
        {
            this.name = name;
            this.path = path;
        }

        // the property named by Path of the activity named Name in the workflow of the bound activity
        private PropertyInfo Resolve(Activity activity, out Activity target)
        {
            Activity root = activity;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            target = root.GetActivityByName(name);
            if (target == null)
            {
                throw new InvalidOperationException("No activity named " + name + " in the workflow.");
            }
            // Path is looked up as a single public property name of the target; a dotted path,
            // which WF follows member by member, is not split here.
            return target.GetType().GetProperty(path);
        }

        public object GetRuntimeValue(Activity activity)
        {
            Activity target;
            return Resolve(activity, out target).GetValue(target, null);
        }

        public void SetRuntimeValue(Activity activity, object value)
        {
            Activity target;
            Resolve(activity, out target).SetValue(target, value, null);
        }
    }

    public class Activity : IComponent
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        private readonly Dictionary<DependencyProperty, ActivityBind> bindings = new Dictionary<DependencyProperty, ActivityBind>();
        private readonly Hashtable userData = new Hashtable();

        public string Name { get; set; }

        public CompositeActivity Parent { get; internal set; }

        public IDictionary UserData
        {
            get { return userData; }
        }

        public ISite Site { get; set; }

        public event EventHandler Disposed { add { } remove { } }

        public void Dispose() { }

        public object GetValue(DependencyProperty dependencyProperty)
        {
            object value;
            if (IsBindingSet(dependencyProperty))
            {
                return bindings[dependencyProperty].GetRuntimeValue(this);
            }
            values.TryGetValue(dependencyProperty, out value);
            return value;
        }

        public void SetValue(DependencyProperty dependencyProperty, object value)
        {
            if (IsBindingSet(dependencyProperty))
            {
                bindings[dependencyProperty].SetRuntimeValue(this, value);
            }
            else
            {
                values[dependencyProperty] = value;
            }
        }

        public bool IsBindingSet(DependencyProperty dependencyProperty)
        {
            return bindings.ContainsKey(dependencyProperty);
        }

        public void SetBinding(DependencyProperty dependencyProperty, ActivityBind bind)
        {
            bindings[dependencyProperty] = bind;
        }

        public Activity GetActivityByName(string activityName)
        {
            if (Name == activityName)
            {
                return this;
            }
            CompositeActivity composite = this as CompositeActivity;
            if (composite != null)
            {
                foreach (Activity child in composite.Activities)
                {
                    Activity found = child.GetActivityByName(activityName);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return ActivityExecutionStatus.Closed;
        }

        protected internal void ApplyWorkflowChanges(WorkflowChanges workflowChanges)
        {
            workflowChanges.Apply();
        }
    }

    public class CompositeActivity : Activity
    {
        private readonly ActivityCollection activities;

        public CompositeActivity()
        {
            activities = new ActivityCollection(this);
        }

        public ActivityCollection Activities
        {
            get { return activities; }
        }

        protected internal virtual void OnActivityChangeAdd(ActivityExecutionContext executionContext, Activity addedActivity) { }
    }

    public sealed class ActivityCollection : Collection<Activity>
    {
        private readonly CompositeActivity owner;

        internal ActivityCollection(CompositeActivity owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Activity item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }

    // Edits made to TransientWorkflow go into the running workflow; applying them asks each parent to accept
    // its added activities (OnActivityChangeAdd), and a throw there takes all of them out again.
    public sealed class WorkflowChanges
    {
        private readonly Dictionary<CompositeActivity, List<Activity>> before = new Dictionary<CompositeActivity, List<Activity>>();

        public WorkflowChanges(Activity rootActivity)
        {
            TransientWorkflow = (CompositeActivity)rootActivity;
            Remember(TransientWorkflow);
        }

        public CompositeActivity TransientWorkflow { get; private set; }

        private void Remember(CompositeActivity composite)
        {
            before[composite] = new List<Activity>(composite.Activities);
            foreach (Activity child in composite.Activities)
            {
                if (child is CompositeActivity)
                {
                    Remember((CompositeActivity)child);
                }
            }
        }

        internal void Apply()
        {
            List<Activity> added = new List<Activity>();
            foreach (KeyValuePair<CompositeActivity, List<Activity>> entry in before)
            {
                added.AddRange(new List<Activity>(entry.Key.Activities).FindAll(activity => !entry.Value.Contains(activity)));
            }
            try
            {
                foreach (Activity activity in added)
                {
                    activity.Parent.OnActivityChangeAdd(new ActivityExecutionContext(), activity);
                }
            }
            catch
            {
                foreach (Activity activity in added)
                {
                    activity.Parent.Activities.Remove(activity);
                }
                throw;
            }
        }
    }
}

namespace System.Workflow.ComponentModel.Compiler
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ActivityValidatorAttribute : Attribute
    {
        public ActivityValidatorAttribute(Type validatorType)
        {
            ValidatorType = validatorType;
        }

        public Type ValidatorType { get; private set; }
    }

    public sealed class ValidationManager
    {
        internal ValidationManager() { }
    }

    public class ActivityValidator
    {
        public virtual ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            return new ValidationErrorCollection();
        }
    }

    public sealed class ValidationError
    {
        /// <summary>
        /// errorNumber is dropped in this stub, while WF keeps it as the error's ErrorNumber.
        /// </summary>
        public ValidationError(string errorText, int errorNumber)
        {
            ErrorText = errorText;
        }

        public string ErrorText { get; private set; }
    }

    public sealed class ValidationErrorCollection : Collection<ValidationError> { }

    public class WorkflowValidationFailedException : Exception
    {
        public WorkflowValidationFailedException(string message, ValidationErrorCollection errors) : base(message)
        {
            Errors = errors;
        }

        public ValidationErrorCollection Errors { get; private set; }
    }
}

namespace System.Workflow.ComponentModel.Design
{
    // TypeDescriptor.CreateDesigner(activity, typeof(IDesigner)) makes the class named in the activity's [Designer].
    public class ActivityDesigner : IDesigner
    {
        public Activity Activity { get; private set; }

        public IComponent Component
        {
            get { return Activity; }
        }

        public DesignerVerbCollection Verbs
        {
            get { return new DesignerVerbCollection(); }
        }

        void IDesigner.Initialize(IComponent component)
        {
            Initialize((Activity)component);
        }

        protected virtual void Initialize(Activity activity)
        {
            Activity = activity;
        }

        public void DoDefaultAction() { }

        public void Dispose() { }
    }

    public sealed class HitTestInfo { }

    public class SequenceDesigner : ActivityDesigner
    {
        public virtual bool CanInsertActivities(HitTestInfo insertLocation, ReadOnlyCollection<Activity> activitiesToInsert)
        {
            return true;
        }
    }
}

namespace System.Workflow.Activities
{
    public class SequenceActivity : CompositeActivity
    {
        // by index, so that activities added by a workflow change run too
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // Each child runs to its end inside this loop and its returned status is ignored,
            // unlike WF, which schedules the children one after another and returns Executing
            // until the last one closes.
            for (int i = 0; i < Activities.Count; i++)
            {
                Activities[i].Execute(executionContext);
            }
            OnSequenceComplete(executionContext);
            return ActivityExecutionStatus.Closed;
        }

        protected virtual void OnSequenceComplete(ActivityExecutionContext executionContext) { }
    }

    public class SequentialWorkflowActivity : SequenceActivity { }
}

namespace System.Workflow.Runtime
{
    public class WorkflowCompletedEventArgs : EventArgs
    {
        internal WorkflowCompletedEventArgs(Dictionary<string, object> outputParameters)
        {
            OutputParameters = outputParameters;
        }

        public Dictionary<string, object> OutputParameters { get; private set; }
    }

    public class WorkflowTerminatedEventArgs : EventArgs
    {
        internal WorkflowTerminatedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public sealed class WorkflowInstance
    {
        private readonly WorkflowRuntime runtime;
        private readonly Activity root;

        internal WorkflowInstance(WorkflowRuntime runtime, Activity root)
        {
            this.runtime = runtime;
            this.root = root;
        }

        public void Start()
        {
            // In this stub the whole workflow runs, and WorkflowCompleted or WorkflowTerminated is
            // raised, before Start returns; in WF, Start only queues the instance for the
            // runtime's scheduler.
            runtime.Run(root);
        }
    }

    public class WorkflowRuntime
    {
        public event EventHandler<WorkflowCompletedEventArgs> WorkflowCompleted;

        public event EventHandler<WorkflowTerminatedEventArgs> WorkflowTerminated;

        public WorkflowInstance CreateWorkflow(Type workflowType)
        {
            return CreateWorkflow(workflowType, null);
        }

        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> namedArgumentValues)
        {
            Activity root = (Activity)Activator.CreateInstance(workflowType);
            if (namedArgumentValues != null)
            {
                foreach (KeyValuePair<string, object> argument in namedArgumentValues)
                {
                    workflowType.GetProperty(argument.Key).SetValue(root, argument.Value, null);
                }
            }
            ValidationErrorCollection errors = new ValidationErrorCollection();
            Validate(root, errors);
            if (errors.Count > 0)
            {
                throw new WorkflowValidationFailedException("The workflow failed validation: " + errors[0].ErrorText, errors);
            }
            return new WorkflowInstance(this, root);
        }

        private static void Validate(Activity activity, ValidationErrorCollection errors)
        {
            foreach (ActivityValidatorAttribute attribute in activity.GetType().GetCustomAttributes(typeof(ActivityValidatorAttribute), true))
            {
                ActivityValidator validator = (ActivityValidator)Activator.CreateInstance(attribute.ValidatorType);
                foreach (ValidationError error in validator.Validate(new ValidationManager(), activity))
                {
                    errors.Add(error);
                }
            }
            CompositeActivity composite = activity as CompositeActivity;
            if (composite != null)
            {
                foreach (Activity child in composite.Activities)
                {
                    Validate(child, errors);
                }
            }
        }

        internal void Run(Activity root)
        {
            try
            {
                root.Execute(new ActivityExecutionContext());
            }
            catch (Exception exception)
            {
                if (WorkflowTerminated != null)
                {
                    WorkflowTerminated(this, new WorkflowTerminatedEventArgs(exception));
                }
                return;
            }
            Dictionary<string, object> outputs = new Dictionary<string, object>();
            foreach (PropertyInfo property in root.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (property.CanRead)
                {
                    outputs[property.Name] = property.GetValue(root, null);
                }
            }
            if (WorkflowCompleted != null)
            {
                WorkflowCompleted(this, new WorkflowCompletedEventArgs(outputs));
            }
        }
    }
}
