/*
 * On Awake, passes each listed accessory's GameObject and type to GMRewrite.ApplyAccessory for
 * this object's Entity; does nothing without one.
 */
using UnityEngine;

public class CC_ApplyAccessories : MonoBehaviour
{
    public AccessoryMB[] accessories;
    void Awake() {
        Entity e = GetComponent<Entity>();
        if (!e)
            return;
        for (int i = 0; i < accessories.Length; i++) {
            AccessoryMB mb = accessories[i];
            GMRewrite.ApplyAccessory(e, mb.gameObject, mb.accessory.type);
        }
    }
}
