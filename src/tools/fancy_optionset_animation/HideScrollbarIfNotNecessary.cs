/*
 * Keeps the scrollbar's object hidden while its handle fills the whole track, and shows it again
 * when scrolling is needed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Scrollbar))]
public class HideScrollbarIfNotNecessary : MonoBehaviour 
{
    public void ValueChanged(Scrollbar scrollbar)
    {
	    // Acts only on a mismatch, for example when the object is shown with size 1.0 or hidden
	    // with size 0.5.
	    if(gameObject.activeSelf == (scrollbar.size >= 1.0f))
		{
            if (gameObject.activeSelf)
            {
                // Hiding is deferred to a later frame through Invoke, and CheckRequired reads the
                // size again then.
                Invoke("CheckRequired", 0.0f);
            }
            else
            {
                gameObject.SetActive(true);
            }
		}
    }

    public void OnEnable()
    {
        CheckRequired();
    }

    private void CheckRequired()
    {
        if (GetComponent<Scrollbar>().size >= 1.0f)
        {
            gameObject.SetActive(false);
        }
    }
}
