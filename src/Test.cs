/*
 * Delegate for a check that takes no arguments and returns a bool.
 */
using UnityEngine;

public delegate bool Test();
