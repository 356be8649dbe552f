using System;

// Inspector: show an array or list with drag-to-reorder
public class ReorderableArrayAttribute : Attribute
{
}
