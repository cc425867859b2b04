/*
 * Display instance whose single method redraws graphics for a host node. It receives the update
 * reason, position, display group, run space, context stack and animation binding together.
 */
namespace App.Tools
{
    internal interface IDisplayUpdater : Behaviors.DisplayInstance
    {
        void UpdateGraphics(App.Geometry.UpdateReason reason, App.Geometry.IDisplayNode host, App.Geometry.ChangeTracker context, DorvetecTypes.Vector3 position, Expressions.DisplayGroup group, Storage.ObjectRunSpace runSpace, Behaviors.ContextStack contextStack, Behaviors.AnimationBinding binding);
    }
}
