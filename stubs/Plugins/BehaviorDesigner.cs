// Stand-in for the Behavior Designer runtime (Opsive): the task base classes, shared variables,
// the task attributes and the Behavior component. The trees themselves are editor assets that
// these machines lack, so a Behavior has no tree to run: enabling it only enables the component.
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	/// <summary>A value that the tasks of a tree share.</summary>
	[Serializable]
	public class SharedVariable<T>
	{
		protected T mValue;
	}

	/// <summary>Runs a character's behaviour tree.</summary>
	public class Behavior : MonoBehaviour
	{
		public void EnableBehavior()
		{
			enabled = true;
		}

		public void DisableBehavior()
		{
			enabled = false;
		}
	}
}

namespace BehaviorDesigner.Runtime.Tasks
{
	public enum TaskStatus { Failure, Success, Running }

	public abstract class Task
	{
		protected GameObject gameObject;

		public virtual void OnAwake() { }

		public virtual void OnStart() { }

		public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }

		public virtual void OnReset() { }
	}

	public abstract class Action : Task
	{
	}

	public abstract class Conditional : Task
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TaskCategoryAttribute : Attribute
	{
		public readonly string Category;

		public TaskCategoryAttribute(string category) { Category = category; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TaskDescriptionAttribute : Attribute
	{
		public readonly string Description;

		public TaskDescriptionAttribute(string description) { Description = description; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RequiredFieldAttribute : Attribute
	{
	}
}
