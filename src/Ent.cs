/*
 * Ent adds nothing to Ally; all of its behaviour is inherited.
 */
using UnityEngine;

public class Ent : Ally
{
}
