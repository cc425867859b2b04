/*
 * Interface for items with an editable name, a description and an initially-expanded flag.
 */
namespace App.Collections;

internal interface INamedExpandable
{
    string Name { get; set; }
    string Description { get; set; }

    bool InitiallyExpanded { get; set; }
}
