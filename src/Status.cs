/*
 * Plain holder of a unit's current and maximum hit points and its stunned flag.
 */
using UnityEngine;

public class Status : MonoBehaviour
{
	public int hp;
	public int maxHp;
	public bool stunned;
}
