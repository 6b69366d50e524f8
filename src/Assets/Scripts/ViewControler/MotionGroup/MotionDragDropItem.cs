/*
 * Handles the end of a drag. Over a surface that has ExampleDragDropSurface, it spawns the prefab
 * under that surface at the last UICamera hit point and destroys itself. Anywhere else, it runs
 * the base release and then tells its Motion that it was moved.
 */
using UnityEngine;


public class MotionDragDropItem : UIDragDropItem
{
	public GameObject prefab;

	[SerializeField]
	Motion m;
	
	[SerializeField]
	MotionGroupItem mgi;

	protected override void OnDragDropRelease( GameObject surface )
	{
		if ( surface != null )
		{
			ExampleDragDropSurface target = surface.GetComponent<ExampleDragDropSurface>();

			if ( target != null )
			{
				GameObject go = NGUITools.AddChild( target.gameObject, prefab );
				go.transform.localScale = target.transform.localScale;

				Transform dragTrans = go.transform;

				dragTrans.position = UICamera.lastWorldPosition;

				if ( target.rotatePlacedObject )
				{
					// Points the placed object along the normal of the hit surface, then tilts it
					// 90 degrees about X.
					dragTrans.rotation = Quaternion.LookRotation( UICamera.lastHit.normal ) *
						Quaternion.Euler( 90f, 0f, 0f );
				}

				NGUITools.Destroy( this.gameObject );

				return;
			}
		}

		base.OnDragDropRelease( surface );

		if ( m != null ) {
			m.SetMotionMoved ();
		} 
	}

	protected override void OnDragDropMove (UnityEngine.Vector2 v)
	{
		base.OnDragDropMove (v);
	}

	protected override void OnDragDropStart ()
	{
		base.OnDragDropStart ();
	}
}
