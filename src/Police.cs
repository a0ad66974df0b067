/*
 * Uses the base character's mood handling and timings unchanged.
 */
using UnityEngine;

public class Police : BossCharacter
{

}
