/*
 * Base for one-shot animations: subclasses call Completed, which raises AnimationComplete for any
 * subscribers and then destroys the animation's object.
 */
using UnityEngine;

 public class BaklavaAnimation : MonoBehaviour
 {
     void Start()
     {
 		
     }
 	
     // Update is called once per frame
     void Update()
     {
 		
     }
	 
	public delegate void BasicEvent();
	public event BasicEvent AnimationComplete;
	 
	protected void Completed()
	{
		if (AnimationComplete != null)
		 {
		   AnimationComplete();
		 }
		Destroy(gameObject);
	}
 } 
