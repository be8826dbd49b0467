/*
 * Draws eight copies of this sprite, each shifted by one world width and/or height, so an object
 * near an edge of a wrapping world also shows on the far side. The copies are made once in Awake
 * as siblings under the same parent, then each LateUpdate moves them and copies the source
 * renderer's settings after the frame's movement. They are shown only while a WorldWrapManager
 * exists and its useSeamlessVisualWrap is on, and they are destroyed with the source since they
 * are not its children.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class WrapSpriteGhosts : MonoBehaviour
{
    /// <summary>
    /// Four edge neighbours plus four corner neighbours, so a sprite crossing a corner also appears
    /// in the diagonally opposite corner.
    /// </summary>
    private static readonly Vector2[] GhostDirections =
    {
        new Vector2(-1f, 0f),
        new Vector2(1f, 0f),
        new Vector2(0f, -1f),
        new Vector2(0f, 1f),
        new Vector2(-1f, -1f),
        new Vector2(-1f, 1f),
        new Vector2(1f, -1f),
        new Vector2(1f, 1f)
    };

    private SpriteRenderer sourceRenderer;
    private SpriteRenderer[] ghostRenderers;
    private Transform[] ghostTransforms;

    private void Awake()
    {
        sourceRenderer = GetComponent<SpriteRenderer>();
        CreateGhosts();
    }

    private void OnEnable()
    {
        SetGhostsActive(true);
    }

    private void OnDisable()
    {
        SetGhostsActive(false);
    }

    private void LateUpdate()
    {
        // Checked every frame, so switching the manager's flag at runtime hides or shows the
        // ghosts at once.
        if (sourceRenderer == null || WorldWrapManager.Instance == null || !WorldWrapManager.Instance.useSeamlessVisualWrap)
        {
            SetGhostsActive(false);
            return;
        }

        SetGhostsActive(true);
        SyncGhosts();
    }

    private void OnDestroy()
    {
        if (ghostTransforms == null)
            return;

        for (int i = 0; i < ghostTransforms.Length; i++)
        {
            if (ghostTransforms[i] != null)
                Destroy(ghostTransforms[i].gameObject);
        }
    }

    private void CreateGhosts()
    {
        ghostRenderers = new SpriteRenderer[GhostDirections.Length];
        ghostTransforms = new Transform[GhostDirections.Length];

        for (int i = 0; i < GhostDirections.Length; i++)
        {
            GameObject ghostObject = new GameObject(name + "_Ghost_" + i);
            // Ghosts share the source's parent, so copying localScale gives them the same scale as
            // the source.
            ghostObject.transform.SetParent(transform.parent, false);

            SpriteRenderer ghostRenderer = ghostObject.AddComponent<SpriteRenderer>();
            ghostTransforms[i] = ghostObject.transform;
            ghostRenderers[i] = ghostRenderer;
        }
    }

    private void SyncGhosts()
    {
        Vector2 worldSize = WorldWrapManager.Instance.worldSize;

        for (int i = 0; i < ghostRenderers.Length; i++)
        {
            SpriteRenderer ghostRenderer = ghostRenderers[i];
            Transform ghostTransform = ghostTransforms[i];
            if (ghostRenderer == null || ghostTransform == null)
                continue;

            // For example, a 172.8 by 97.2 world, a source at (80, 10) and direction (-1, 1) place
            // the ghost at (-92.8, 107.2); z follows the source.
            ghostTransform.position = transform.position + (Vector3)Vector2.Scale(worldSize, GhostDirections[i]);
            ghostTransform.rotation = transform.rotation;
            ghostTransform.localScale = transform.localScale;

            // These settings are copied every frame so sprite swaps, tint changes and flips on the
            // source carry over to its ghosts.
            ghostRenderer.enabled = sourceRenderer.enabled;
            ghostRenderer.sprite = sourceRenderer.sprite;
            ghostRenderer.color = sourceRenderer.color;
            ghostRenderer.flipX = sourceRenderer.flipX;
            ghostRenderer.flipY = sourceRenderer.flipY;
            ghostRenderer.drawMode = sourceRenderer.drawMode;
            ghostRenderer.size = sourceRenderer.size;
            ghostRenderer.sortingLayerID = sourceRenderer.sortingLayerID;
            ghostRenderer.sortingOrder = sourceRenderer.sortingOrder;
            ghostRenderer.maskInteraction = sourceRenderer.maskInteraction;
            ghostRenderer.sharedMaterial = sourceRenderer.sharedMaterial;
        }
    }

    private void SetGhostsActive(bool isActive)
    {
        if (ghostTransforms == null)
            return;

        // Even a request to show the ghosts is overridden unless the manager exists with visual
        // wrap on, so OnEnable never shows them while wrap is off.
        bool activeState = isActive
            && WorldWrapManager.Instance != null
            && WorldWrapManager.Instance.useSeamlessVisualWrap;

        for (int i = 0; i < ghostTransforms.Length; i++)
        {
            if (ghostTransforms[i] != null)
                ghostTransforms[i].gameObject.SetActive(activeState);
        }
    }
}
