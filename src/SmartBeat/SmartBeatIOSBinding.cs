/*
 * Declares a SmartBeatIOSBinding class with no members.
 */
using UnityEngine;

namespace SmartBeat
{
	public class SmartBeatIOSBinding {
	}
}
