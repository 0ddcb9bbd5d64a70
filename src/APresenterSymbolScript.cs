/*
 * Base component requiring initialize(); getTypeName returns the runtime type's full name.
 */
using UnityEngine;
using Utils;

public abstract class APresenterSymbolScript : MonoBehaviour
{
    public abstract void initialize();
    public string getTypeName()
    {
        return GetType().ToString();
    }
}
