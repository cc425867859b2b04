namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// The values are cast to ElementResolver.ObjectType (ParentObject 0, AssociatedObject 1,
    /// SpecificObject 2; the EntityObject property shows at 2), so they follow it: the builders'
    /// DestroyParent passes Parent, Destroy() This, the step's default (AssociatedObject), and
    /// Destroy with an expression Expression, the specific object it names.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum DestroyType
    {
        Parent = 0,
        AssociatedObject = 1,
        This = AssociatedObject,
        Expression = 2,
    }
}
