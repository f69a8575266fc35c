/*
 * Starts the camera move to the configured scene, which happens one frame later, and opens the
 * shop dialogue immediately.
 */
using UnityEngine;


public class ShopOpenerInteraction : MovingInteraction
{   
    [SerializeField] private ShopController shopController;
    public override void Interact()
    {   
        base.Interact();
        shopController.OpenShopDialogue();
    }
}
