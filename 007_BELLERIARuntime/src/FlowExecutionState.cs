/*
 * Names the stages a flow execution can be in, from Initial (0) to Failed (4).
 */
namespace BELLERIA.Runtime
{
    public enum FlowExecutionState
    {
        Initial,
        Started,
        Pending,
        Finished,
        Failed,
    }
}
