/*
 * Moves the player across rows of tiles by scripted jumps, where A or D picks the left or right
 * tile of the next row. FixedUpdate carries the body along an arc while it is kinematic, and then
 * physics takes over again so that the collision callbacks can confirm a landing on the top of the
 * chosen tile. A strong tile advances the row, records the score and may swap the controls, while
 * any other tile breaks and starts a restart. The restart waits, regenerates the bridge and puts
 * the body back at its start pose. The isJumping, waitingForLanding and isRestarting flags block
 * input, so a new jump can only begin when none of them is set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public class PlayerMovement : MonoBehaviour
{
    /// <summary>
    /// The hash is computed once, so each SetBool call avoids a string lookup.
    /// </summary>
    private static readonly int IsJumpingHash = Animator.StringToHash("IsJumping");

    [Header("References")]
    [SerializeField] private BridgeGenerator bridgeGenerator;
    [SerializeField] private Animator characterAnimator;
    [Tooltip("Текст внутри картинки слева: клавиша прыжка влево.")]
    [SerializeField] private Text leftControlText;
    [Tooltip("Текст внутри картинки справа: клавиша прыжка вправо.")]
    [SerializeField] private Text rightControlText;

    [Header("Control switching")]
    [Tooltip("Для сравнения FPS: меняйте перед запуском Play Mode.")]
    [SerializeField] private bool enableRandomControlSwap = true;

    [Header("Jump")]
    [SerializeField] private float jumpDuration = 0.35f;
    [SerializeField] private float jumpHeight = 0.8f;
    [SerializeField] private float landingClearance = 0.03f;

    [Header("Restart")]
    [SerializeField] private float restartDelay = 1.5f;
    [SerializeField] private float fallDistance = 10f;

    /// <summary>
    /// controlsReversed swaps the meaning of A and D. sectionsUntilControlSwap counts the sections
    /// still to finish before the next swap, and lastCountedSection stops a section from being
    /// counted twice.
    /// </summary>
    private bool controlsReversed;
    private int sectionsUntilControlSwap;
    private int lastCountedSection;

    private Rigidbody rb;
    private Collider playerCollider;
    private GlassScore glassScore;
    private GlassCheck targetTile;
    /// <summary>
    /// currentRow is the last row landed on, and it starts one before the first row so that the
    /// first jump targets FirstGlobalRowIndex.
    /// </summary>
    private int currentRow;
    private bool isJumping;
    private bool waitingForLanding;
    private bool isRestarting;

    private Vector3 jumpStart;
    private Vector3 jumpEnd;
    private float jumpTimer;

    private Vector3 startPosition;
    private Quaternion startRotation;
    /// <summary>
    /// This is the distance from the body's pivot down to the collider's lowest point. It is added
    /// to a landing point so the feet, not the pivot, end on the tile: with the pivot at y 1 and
    /// the collider bottom at 0, the offset is 1.
    /// </summary>
    private float playerBottomOffset;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        playerCollider = GetComponent<Collider>();
        glassScore = GetComponent<GlassScore>();

        // GlassScore is added when it is absent, so later calls never find it null.
        if (glassScore == null)
        {
            glassScore = gameObject.AddComponent<GlassScore>();
        }

        if (characterAnimator == null)
        {
            characterAnimator = GetComponentInChildren<Animator>();
        }

        if (characterAnimator != null)
        {
            // Root motion is turned off so that animation does not move the body against
            // MovePosition.
            characterAnimator.applyRootMotion = false;
        }

        rb.useGravity = true;
        rb.isKinematic = false;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.constraints = RigidbodyConstraints.FreezeRotation;

        // The start pose serves both as the base for the fall check and as the point a restart
        // returns to.
        startPosition = rb.position;
        startRotation = rb.rotation;
        playerBottomOffset = rb.position.y - playerCollider.bounds.min.y;
    }

    private void Start()
    {
        if (bridgeGenerator == null)
        {
            Debug.LogError("Назначьте BridgeGenerator в PlayerMovement.", this);
            enabled = false;
            return;
        }

        currentRow = bridgeGenerator.FirstGlobalRowIndex - 1;
        // The canvas is taken from the left label's parents, and it is null when that label is not
        // assigned.
        Canvas gameCanvas = leftControlText != null ? leftControlText.GetComponentInParent<Canvas>() : null;
        glassScore.InitializeDisplay(gameCanvas);
        glassScore.BeginRun();
        ResetControls();

        if (characterAnimator != null)
        {
            characterAnimator.SetBool(IsJumpingHash, false);
        }
    }

    private void Update()
    {
        // Nothing runs while the game is paused with a time scale of zero.
        if (Time.timeScale <= 0f)
        {
            return;
        }

        // The fall check comes before the busy check, so a fall while waiting for a landing still
        // restarts. With a start y of 2 and a fallDistance of 10, a restart begins below -8.
        if (!isRestarting && rb.position.y < startPosition.y - fallDistance)
        {
            StartRestart();
            return;
        }

        if (isJumping || waitingForLanding || isRestarting)
        {
            return;
        }

        Keyboard keyboard = Keyboard.current;
        if (keyboard == null)
        {
            return;
        }

        // A jumps left unless the controls are reversed. If A and D are both pressed in the same
        // frame, A wins.
        if (keyboard.aKey.wasPressedThisFrame)
        {
            StartJump(!controlsReversed);
        }
        else if (keyboard.dKey.wasPressedThisFrame)
        {
            StartJump(controlsReversed);
        }
    }

    private void StartJump(bool chooseLeft)
    {
        int nextRow = currentRow + 1;

        // If no tile is found, no state changes and no jump starts.
        if (!bridgeGenerator.TryGetTile(nextRow, chooseLeft, out targetTile))
        {
            Debug.LogWarning($"Не найдена плитка ряда {nextRow}.", this);
            return;
        }

        jumpStart = rb.position;
        Vector3 landingPoint = targetTile.GetLandingPoint();
        // With a landing y of 1.0, an offset of 0.9 and a clearance of 0.03, the jump ends at y
        // 1.93, just above the glass.
        jumpEnd = landingPoint + Vector3.up * (playerBottomOffset + landingClearance);
        jumpTimer = 0f;
        isJumping = true;

        if (characterAnimator != null)
        {
            characterAnimator.SetBool(IsJumpingHash, true);
        }

        // jump moves the body by MovePosition, so gravity stays off until landing
        rb.linearVelocity = Vector3.zero;
        rb.useGravity = false;
        rb.isKinematic = true;
    }

    private void FixedUpdate()
    {
        if (!isJumping)
        {
            return;
        }

        jumpTimer += Time.fixedDeltaTime;
        // t runs from 0 to 1, and the clamp makes the last step land exactly on jumpEnd. With 0.35
        // s and a 0.02 s fixed step, the jump takes 18 steps.
        float t = Mathf.Clamp01(jumpTimer / jumpDuration);
        Vector3 newPosition = Vector3.Lerp(jumpStart, jumpEnd, t);
        // 4h·t(1−t) is zero at both ends and reaches jumpHeight at t = 0.5, for example 4·0.8·0.25
        // = 0.8.
        newPosition.y += 4f * jumpHeight * t * (1f - t);

        rb.MovePosition(newPosition);

        if (t >= 1f)
        {
            FinishJump();
        }
    }

    /// <summary>
    /// Physics takes back the body here. It falls across the small clearance, and the landing only
    /// counts once CheckLanding sees contact.
    /// </summary>
    private void FinishJump()
    {
        isJumping = false;
        waitingForLanding = true;

        if (characterAnimator != null)
        {
            characterAnimator.SetBool(IsJumpingHash, false);
        }

        rb.isKinematic = false;
        rb.useGravity = true;
        rb.linearVelocity = Vector3.zero;
    }

    private void OnCollisionEnter(Collision collision)
    {
        CheckLanding(collision);
    }

    /// <summary>
    /// Stay is checked as well, because the body may already touch the tile when waitingForLanding
    /// turns on, and then Enter would not fire again.
    /// </summary>
    private void OnCollisionStay(Collision collision)
    {
        CheckLanding(collision);
    }

    private void CheckLanding(Collision collision)
    {
        if (!waitingForLanding || targetTile == null)
        {
            return;
        }

        // GetComponentInParent lets colliders on a tile's children count as that tile.
        GlassCheck landedTile = collision.collider.GetComponentInParent<GlassCheck>();
        if (landedTile != targetTile)
        {
            // выходим из зоны перехода, но не засчитываем приземление
            bridgeGenerator.PlayerReachedRow(currentRow);
            return;
        }

        bool hitTop = false;
        // At least one contact normal must point mostly upward (y above 0.5), so touching the side
        // of a tile is not a landing.
        for (int i = 0; i < collision.contactCount; i++)
        {
            if (collision.GetContact(i).normal.y > 0.5f)
            {
                hitTop = true;
                break;
            }
        }

        if (!hitTop)
        {
            return;
        }

        // The row comes from the tile itself rather than from adding one to the current row.
        currentRow = landedTile.rowIndex;
        waitingForLanding = false;
        targetTile = null;

        if (characterAnimator != null)
        {
            characterAnimator.SetBool(IsJumpingHash, false);
        }

        Debug.Log($"Приземление: ряд {currentRow}, " +
                  $"прочное = {landedTile.isStrong}");

        if (landedTile.isStrong)
        {
            glassScore.RecordLanding(currentRow);
            UpdateControlsForProgress();
            bridgeGenerator.PlayerReachedRow(currentRow);
        }
        else
        {
            // StartRestart clears the jump flags and the target, so no more landings are checked.
            landedTile.Break();
            StartRestart();
        }
    }

    private void ResetControls()
    {
        controlsReversed = false;
        lastCountedSection = 0;
        // Random.Range with ints excludes its maximum, which gives 1 to 4 sections. In disabled
        // mode the count stays 0, because UpdateControlsForProgress returns at once.
        sectionsUntilControlSwap = enableRandomControlSwap ? Random.Range(1, 5) : 0;
        RefreshControlLabels();
    }

    private void UpdateControlsForProgress()
    {
        // disabled mode keeps a stable mapping
        if (!enableRandomControlSwap)
        {
            return;
        }

        // With a first row of 5, a currentRow of 14 and 5 rows per section, rowsInCurrentRun is
        // 10, which divides evenly, so completedSections is 2.
        int rowsInCurrentRun = currentRow - bridgeGenerator.FirstGlobalRowIndex + 1;
        int rowsPerSection = bridgeGenerator.SectionRowCount;

        if (rowsInCurrentRun <= 0 || rowsInCurrentRun % rowsPerSection != 0)
        {
            return;
        }

        int completedSections = rowsInCurrentRun / rowsPerSection;
        // Landing on the same row again cannot count a section twice.
        if (completedSections <= lastCountedSection)
        {
            return;
        }

        lastCountedSection = completedSections;
        sectionsUntilControlSwap--;

        if (sectionsUntilControlSwap > 0)
        {
            return;
        }

        // When the countdown runs out, the mapping flips, a new 1 to 4 countdown is drawn, the
        // labels are updated and the section just completed is highlighted.
        controlsReversed = !controlsReversed;
        sectionsUntilControlSwap = Random.Range(1, 5);
        RefreshControlLabels();
        bridgeGenerator.HighlightControlSwapSection(completedSections);
    }

    private void RefreshControlLabels()
    {
        // labels show which key jumps in each direction
        if (leftControlText != null)
        {
            leftControlText.text = controlsReversed ? "D" : "A";
        }

        if (rightControlText != null)
        {
            rightControlText.text = controlsReversed ? "A" : "D";
        }
    }

    private void StartRestart()
    {
        // A fall and a broken tile can both call this, and the guard keeps a second coroutine from
        // starting.
        if (isRestarting)
        {
            return;
        }

        isRestarting = true;
        isJumping = false;
        waitingForLanding = false;
        targetTile = null;

        if (characterAnimator != null)
        {
            characterAnimator.SetBool(IsJumpingHash, false);
        }

        StartCoroutine(RestartRoutine());
    }

    private IEnumerator RestartRoutine()
    {
        yield return new WaitForSeconds(restartDelay);

        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        // The body stays kinematic while the bridge regenerates and the pose is reset, so physics
        // cannot move it partway through.
        rb.useGravity = false;
        rb.isKinematic = true;

        bridgeGenerator.Regenerate();

        rb.position = startPosition;
        rb.rotation = startRotation;
        currentRow = bridgeGenerator.FirstGlobalRowIndex - 1;
        glassScore.BeginRun();
        ResetControls();

        if (characterAnimator != null)
        {
            characterAnimator.SetBool(IsJumpingHash, false);
        }

        // SyncTransforms pushes the new pose into physics before one fixed step passes.
        // isRestarting is cleared last, so input and the fall check stay off until the body is
        // dynamic again.
        Physics.SyncTransforms();
        yield return new WaitForFixedUpdate();

        rb.isKinematic = false;
        rb.useGravity = true;
        isRestarting = false;
    }
}
