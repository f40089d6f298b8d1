/*
 * Delegate for a callback that takes no arguments and returns nothing.
 */
using UnityEngine;

public delegate void _callbacks();
