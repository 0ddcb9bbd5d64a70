/*
 * Contract for an item with width, settable X position, transform, text, content, visibility and
 * teardown.
 */
using UnityEngine;
public interface IPresRowable  {
	float XSize{get;}
	float XPosition{get;set;}
	Transform getTransform();
	string getName();
	string getDesciption();
	System.Object getContent();
	bool visible{get;set;}
	bool getUsed();
	void destroy();
}
