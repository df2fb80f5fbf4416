using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Shared by every level: base positions to snap dragged objects back to, the next-level button
/// and loading the next scene in the build order (Start again after Final).
/// </summary>
public class BaseLevel : MonoBehaviour
{
    public Button buttonNextLevel;

    protected Dictionary<Transform, Vector3> basePositions = new Dictionary<Transform, Vector3>();

    protected virtual void Awake()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    /// <summary>
    /// Puts the object back at its recorded base position at once; keepX or keepY leaves that axis
    /// where it is.
    /// </summary>
    public void ResetPosition(Transform trans, bool keepX = false, bool keepY = false)
    {
        Vector3 basePos = basePositions[trans];
        trans.position = new Vector3(keepX ? trans.position.x : basePos.x, keepY ? trans.position.y : basePos.y, basePos.z);
    }

    public void OnMaxProgressEnableNextLevel()
    {
        buttonNextLevel.interactable = true;
    }

    public void LoadNextLevel(bool loadNextScene = true)
    {
        if (loadNextScene)
            SceneManager.LoadScene((SceneManager.GetActiveScene().buildIndex + 1) % SceneManager.sceneCountInBuildSettings);
    }
}
