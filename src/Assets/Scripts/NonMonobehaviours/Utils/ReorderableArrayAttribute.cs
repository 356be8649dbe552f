using System;
using UnityEngine;

// Inspector: show an array or list with drag-to-reorder
public class ReorderableArrayAttribute : Attribute
{
}
