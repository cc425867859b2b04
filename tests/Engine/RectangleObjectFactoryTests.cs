using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using DorvetecTypes;
using Xunit;

namespace Tests.Engine
{
    // The preview the status table tool draws while its second corner is dragged.
    public class RectangleObjectFactoryTests
    {
        // Stands in for the renderer: records the shapes set on it, and hands out the given
        // preview as the node's world transform.
        private class Renderer<T> : RealProxy
        {
            public readonly List<object[]> Shapes = new List<object[]>();
            private readonly object preview;

            public Renderer(object preview) : base(typeof(T)) => this.preview = preview;

            public T Instance => (T)GetTransparentProxy();

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                if (call.MethodName == "SetShape")
                    Shapes.Add(call.Args);
                return new ReturnMessage(call.MethodName == "GetWorldTransform" ? preview : null, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ThePreviewSpansTheFirstCornerAndThePointer()
        {
            var preview = new Renderer<Expressions.Ellipse>(null);
            var context = new App.Tools.ChartContext(null, new Constraints.ServiceContainer()) { Display = new Renderer<App.Geometry.IDisplayNode>(preview.Instance).Instance };
            var tool = new App.Tools.RectangleObjectFactory(context);

            tool.CollectPoint(new Vector3(0, 0, 0), null, null);
            tool.AdjustLastPoint(new Vector3(4, 0, -2), null);

            object[] shape = preview.Shapes.Last();
            Assert.Equal(4.0, shape[0]);
            Assert.Equal(2.0, shape[1]);
        }
    }
}
