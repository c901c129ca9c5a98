/*
 * Decides whether a checklist task passes. Init sets passes from the state setting and, for a
 * Default state on a test task, picks it at random with even odds. Passes initializes on first
 * read.
 */
using UnityEngine;

public class Checklist : TaskComponent
{
	public enum State { Default, AlwaysPasses, AlwaysFails}
	public State state;

	[System.NonSerialized] public bool passes = false;
	public bool Passes 
	{
		get
		{
			if (!initialized)
				Init(Task);

			// For a grouped task, the group head is initialized first so that it can settle passes
			// before it is returned.
			if (Task.GetTaskComponent<GroupHead>(out var head))
			{
				head.InitializeGroupTask();
				return passes; 
			}
			if (Task.GetTaskComponent<GroupNode>(out var node))
			{
				node.Head.InitializeGroupTask();
				return passes;
			}

			return passes;
		}
	}
	[System.NonSerialized] public bool userPassed = true;

    public override bool Init(GameTask task)
	{
		if (!base.Init(task))
			return false;

        Debug.Log("InitChecklist: " + task.data.Title);

        if (state == State.AlwaysPasses)
		{
			passes = true;
		}
		else if(!task.isTest || state == State.AlwaysFails)
		{
			passes = false;
		}
		else //task.isTest
		{
			passes = Random.value > 0.5f;
		}

        return true;
	}
}
