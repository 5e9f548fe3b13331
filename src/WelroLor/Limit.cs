/*
 * Decorator that lets its child start at most m_maxExecutions times over the task's life. A child
 * that is still running may always continue.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    [TaskDescription("The Limit task will prevent the child task to execute if the number of max executions is exceeded. Will return success if execeeded or will return child status otherwise.")]
    public sealed class Limit : Decorator
    {
        public int m_maxExecutions = 1;

        int m_currentExecutions;
        TaskStatus executionStatus = TaskStatus.Inactive;

        public override void OnAwake()
        {
            m_currentExecutions = 0;
        }

        public override bool CanExecute()
        {
            // A Running child may always continue. A new run needs both an ended previous run and
            // a counter below the limit. Example: with limit 1, after one run 1 < 1 is false, so
            // the child is blocked.
            return (m_currentExecutions < m_maxExecutions && executionStatus == TaskStatus.Inactive) || executionStatus == TaskStatus.Running;
        }

        public override void OnChildExecuted(TaskStatus childStatus)
        {
            executionStatus = childStatus;
            // The counter is only reset on awake, so the limit is not restored when the task ends.
            m_currentExecutions++;
        }

        public override void OnEnd()
        {
            executionStatus = TaskStatus.Inactive;
        }
    }
}
