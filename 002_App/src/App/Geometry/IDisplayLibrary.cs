/*
 * Named library of displays, with a description and a path, that exposes five visual collections
 * and returns a display node for a material channel.
 */
namespace App.Geometry
{
    internal interface IDisplayLibrary
    {
        IDisplayNode GetDisplayFor(MaterialChannel lT);

        IVisualCollection ItemsAll { get; }
        IVisualCollection ItemsCopy { get; }
        IVisualCollection ItemsByKind { get; }
        IVisualCollection ItemsByKindCopy { get; }
        IVisualCollection ItemsActive { get; }

        string LibraryName { get; }

        string LibraryDescription { get; }

        string LibraryPath { get; }
    }
}
