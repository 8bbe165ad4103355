/*
 * Checks how ProcessModel hands out WFIDs, keeps its children and connections, fills in defaults
 * and validates. Build adds two TaskModel nodes and a FlowModel, then connects them outgoing from
 * the first task to the flow and incoming from the flow to the second task. Each invalid case
 * breaks this graph in one way and expects CheckValidation to return false, and repairing it must
 * restore true.
 */
using System;
using System.Drawing;
using System.Linq;
using B1Studio.Designer.Framework.Model;
using B1Studio.Designer.Workflow.Models;
using B1Studio.Designer.Workflow.Models.Exceptions;
using Xunit;

namespace Tests.Designer
{
    /// <summary>
    /// The node name "task" is the prefix of this model's WFIDs: task1, task2 and so on.
    /// </summary>
    [WFXmlNode("task")]
    public class TaskModel : FlowNodeModel
    {
        public TaskModel(ProcessModel process) : base(process) { }
    }

    public class WorkflowModelTests
    {
        // Builds task1 -> flow -> task2 in a process, the way the designer adds and connects them.
        private static ProcessModel Build(out TaskModel a, out TaskModel b, out FlowModel flow)
        {
            var process = new ProcessModel();
            a = new TaskModel(process);
            process.AddChild(a);
            b = new TaskModel(process);
            process.AddChild(b);
            flow = new FlowModel(process);
            process.AddChild(flow);
            process.AddOutgoingConnection(a, flow);
            process.AddIncomingConnection(b, flow);
            return process;
        }

        [Fact]
        public void BuildsAndValidatesAProcess()
        {
            var process = Build(out var a, out var b, out var flow);

            Assert.Equal("process1", process.WFID);
            Assert.StartsWith("process1", process.Name);
            Assert.Equal(new[] { "task1", "task2" }, new[] { a.WFID, b.WFID });
            Assert.Equal("sequenceFlow1", flow.WFID);
            Assert.Same(process, a.Container);
            Assert.Contains(process, process.Definitions.RootElements);
            // Only the two tasks are flow nodes; the flow counts toward Count but not here.
            Assert.Equal(2, process.GetElementByType(typeof(FlowNodeModel)).Count());
            Assert.Equal(3, process.Count);
            // A new process comes with one resource, B1UserList, which has a single required
            // parameter.
            var users = process.Resources.Single();
            Assert.Equal("B1UserList", users.WFID);
            Assert.True(users.Parameters.Single().IsRequired);
            Assert.True(process.CheckValidation());
            // A second check gives the same result, so validating alters nothing that decides
            // validity.
            Assert.True(process.CheckValidation());

            var view = new ViewModel();
            process.MinSize = new Size(50, 40);
            process.Bounds = new Rectangle(10, 20, 30, 60);
            process.AddToViewModel(view);
            // AddToViewModel enlarges the bounds to MinSize in each dimension. Width 30 grows to
            // 50, height 60 already exceeds 40, and the position stays at 10, 20.
            Assert.Equal(new Rectangle(10, 20, 50, 60), process.Bounds);
            Assert.Equal(process.ID, view.RootID);
            Assert.Contains(process, view.Models);
        }

        [Fact]
        public void RemovedIdsAreHandedOutAgain()
        {
            var process = Build(out var a, out var b, out var flow);
            process.RemoveChild(b.ID);
            // With task2 removed, a new task gets task2 again; the model made here is never added.
            Assert.Equal("task2", new TaskModel(process).WFID);
            a.WFID = "task2";
            // Now only task2 is in use, and the next id is task3, not the free task1.
            Assert.Equal("task3", new TaskModel(process).WFID);
        }

        [Fact]
        public void DuplicateElementIsRefused()
        {
            var process = Build(out var a, out _, out _);
            // Adding the same element twice throws and leaves the count at 3.
            Assert.Throws<DuplicateIDException>(() => process.AddChild(a));
            Assert.Equal(3, process.Count);
        }

        [Fact]
        public void InvalidProcessesAreRefused()
        {
            var process = Build(out var a, out var b, out var flow);
            b.WFID = a.WFID;
            Assert.False(process.CheckValidation());

            process = Build(out a, out b, out flow);
            // RemoveIncomingConnection takes the flow first and then the node.
            process.RemoveIncomingConnection(flow, b);
            Assert.False(process.CheckValidation());
            process.AddIncomingConnection(b, flow);
            Assert.True(process.CheckValidation());

            process.RemoveChild(b.ID);
            // Removing b leaves the flow without a target.
            Assert.False(process.CheckValidation());

            Assert.False(new ProcessModel().CheckValidation());
        }
    }
}
