using System.Collections;
using System.Text;
using UnityEngine;

/// <summary>
/// Base of the scene controllers and lobby parts: the wait and result state that their
/// coroutines share, and a start that runs the overridable ExecStart coroutine.
/// </summary>
public class BaseMonoBehaviour : MonoBehaviour
{
    protected StringBuilder sb = new StringBuilder();
    protected bool enumWait;
    protected bool enumSuccess;
    protected float enumTime;
    protected int enumRC;
    protected int tmpCount;

    protected virtual void Start()
    {
        StartCoroutine(ExecStart());
    }

    protected virtual IEnumerator ExecStart()
    {
        yield break;
    }
}
