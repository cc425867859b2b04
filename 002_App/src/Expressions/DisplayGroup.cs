using App.Geometry;
using DorvetecTypes;

namespace Expressions
{
    /// <summary>
    /// A renderer's group node: children added to it move, turn and scale with it. The renderer
    /// supplies it through IDisplayNode.GetStyle; the engine only declares what it calls.
    /// </summary>
    internal interface DisplayGroup : IVisualTransform
    {
        void AddChild(IVisualTransform child);
        /// <summary>
        /// Takes the child out of the group and releases it.
        /// </summary>
        void RemoveChild(IVisualTransform child);
        void SetPosition(Vector3 position);
        void SetOrientation(Quaternion orientation);
        void SetScale(Vector3 scale);
        /// <summary>
        /// The rotation the group applies at its endpoint. Detaching goes through
        /// IVisualTransform.LinkEndpoint, which this hides.
        /// </summary>
        new Quaternion LinkEndpoint();
    }
}
