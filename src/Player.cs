/*
 * Runs the first-person player: each frame it reads mouse, keyboard and touch input and turns it
 * into look rotation, walking or flying movement and block edits, then applies gravity and jumps
 * through a CharacterController. Look input only changes targetRotation, and Update eases the body
 * (yaw) and the camera (pitch) toward it. The input methods set tryUp and tryDowm before Fly and
 * Jump read them, so Update's call order matters. After initConfig restores saved state,
 * startActive starts coroutines that stream chunks around the player every 0.1 s and save the
 * player's state every 2 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class Player : MonoBehaviour
{
    public float gravity = -9.81f;
    public float walkSpeed = 3f;
    public float sprintSpeed = 5f;
    public float jumpSpeed = 5f;
    public float flyHorizontalSpeed = 5f;
    public float flyVerticalSpeed = 5f;
    public float jumpRestTime = 1.0f;
    public float flyDoubleTime = 0.5f;
    public float mouseSensitivity = 3f;
    public float touchSensitivity = 0.5f;
    public float methodDistance = 5f;
    public int loadDistance = 16;
    public int unloadDistance = 24;

    public Vector3 pivotOffset = new Vector3(0, 0, 0);
    public float rayOffset = 0.3f;
    public float playerRotSmooth = 0.2f;
    public float angleV_min = -89;
    public float angleV_max = 89;
    public float joystickRadius = 50;
    public Map map;
    public Data data;

    public GameObject cam;
    public GameObject joystick;
    public GameObject stick;

    public Text positionText;
    public Text chunkText;
    public Text velocityText;
    public Text rotationText;
    public Text flyText;
    public Text collisionText;
    public Text OperateText;

    /// <summary>
    /// Velocity applied every frame by Velocity; after initConfig only its y part is changed here,
    /// by gravity, landing, jumping and entering flight.
    /// </summary>
    private Vector3 velocity;
    /// <summary>
    /// Pitch (x) and yaw (y) the view is heading toward; Rotate keeps x within
    /// angleV_min..angleV_max and y within [0, 360).
    /// </summary>
    private Vector3 targetRotation;
    /// <summary>
    /// Time of the previous Space press, which TryUp uses to detect double presses.
    /// </summary>
    private float lastUpTime;
    private float lastJumpTime;
    /// <summary>
    /// tryUp is true while Space or the on-screen jump button is held; tryDowm is true while either
    /// Shift key is held.
    /// </summary>
    private bool tryUp;
    private bool tryDowm;
    private bool jumpButton;
    private bool isFlying;
    private bool mouseLeftDown;
    private bool mouseRightDown;
    /// <summary>
    /// Active touches, split by the screen half they began on; a finger stays in its list until it
    /// ends, even if it crosses the middle.
    /// </summary>
    private List<Finger> leftFingers = new List<Finger>();
    private List<Finger> rightFingers = new List<Finger>();

    private CharacterController controller;
    private Rigidbody rbody;
    private RectTransform canvasRT;

    /// <summary>
    /// Pixel distance a right-side finger may drift from where it went down before it is marked not
    /// valid.
    /// </summary>
    public int maxValidDelta = 50;

    private struct chunksBoundary {
        public int cx0;
        public int cx1;
        public int cz0;
        public int cz1;
        public chunksBoundary (int cx0, int cx1, int cz0, int cz1) {
            this.cx0 = cx0;
            this.cx1 = cx1;
            this.cz0 = cz0;
            this.cz1 = cz1;
        }
    }

    /// <summary>
    /// A value type, so code that edits a list entry must copy it out, change it and write it back.
    /// </summary>
    private struct Finger {
        public int id;
        public float t0;
        public Vector2 pos0;
        public Vector2 pos;
        public Vector2 delta;
        public TouchPhase status;
        public bool vaild;
        
        public Finger (int id, Vector2 pos) {
            this.id = id;
            this.t0 = Time.time;
            this.pos0 = pos;
            this.pos = pos;
            this.delta = new Vector2 (0, 0);
            this.status = TouchPhase.Began;
            this.vaild = true;
        }

        public void SetVaild (bool vaild) {
            this.vaild = vaild;
        }
    }

    void Start () {
        controller = GetComponent<CharacterController>();
        // The canvas size is needed to convert touch pixels into canvas units for the joystick.
        canvasRT = GameObject.Find ("Canvas").GetComponent<RectTransform> ();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    /// <summary>
    /// Neither coroutine runs until this is called.
    /// </summary>
    public void startActive () {
        StartCoroutine ("UpdateChunk");
        StartCoroutine ("SaveInfo");
    }

    public void initConfig (Data.PlayerInfo playerInfo) {
        transform.position = playerInfo.position;
        targetRotation = playerInfo.rotation;
        // Pitch goes on the camera and yaw on the body, set directly so the view does not ease in
        // from the default rotation.
        cam.transform.localEulerAngles = new Vector3 (targetRotation.x, 0, 0);
        transform.localEulerAngles = new Vector3 (0, targetRotation.y, 0);
        velocity = playerInfo.velocity;
        isFlying = playerInfo.isFlying;
    }

    void Update () {
        //更新视角方向
        Vector3 camRot = new Vector3 (targetRotation.x, 0, 0);
        Vector3 playerRot = new Vector3 (0, targetRotation.y, 0);
        // Each frame closes playerRotSmooth of the remaining gap, 20% at the default 0.2, so the
        // view trails the input slightly.
        transform.localRotation = Quaternion.Lerp (transform.localRotation, Quaternion.Euler (playerRot), playerRotSmooth);
        cam.transform.localRotation = Quaternion.Lerp (cam.transform.localRotation, Quaternion.Euler (camRot), playerRotSmooth);

        //如果间隔时间为0，时停
        if (Time.deltaTime == 0.0f) {
            return;
        }

        //更新方块选中
        MouseDown ();
        //更新鼠标摄像头
        MouseRotation ();
        //更新键盘移动
        KeyboardMove ();

        //更新视角触摸
        TouchUpdate();

        // Fly and Jump must run after KeyboardMove has refreshed tryUp and tryDowm for this frame.
        Fly ();
        Jump ();
        Velocity ();
    }

    private bool IsGrounded () {
        float dist = controller.height;// 实际的角色高度

        float offsetDist = controller.radius;// 沿 ray 方向的最大投射距离

        // The sphere starts one controller height above the position and sweeps down the same
        // distance, so it tests from head height down to the position's level, using the
        // controller's radius.
        var ray = new Ray(transform.position + Vector3.up * dist, Vector3.down);

        return Physics.SphereCast(ray, offsetDist, dist);
    }


    private void Move (Vector3 delta) {
        // TransformDirection turns the input-space delta into world space, so forward follows the
        // player's yaw.
        controller.Move (transform.TransformDirection (delta));
        Vector3 position = transform.position;
        positionText.text = "position: (" + ((int) position.x).ToString () + ", " + ((int) position.y).ToString () + ", " + ((int) position.z).ToString () + ")";
        // Chunks are 16 units wide, and Floor keeps negative coordinates correct: x = -1 gives
        // chunk -1, and x = 17 gives chunk 1.
        int cx = (int) Mathf.Floor (position.x / 16f);
        int cz = (int) Mathf.Floor (position.z / 16f);
        chunkText.text = "chunk: (" + cx.ToString () + ", " + cz.ToString () + ")";
    }

    private void Rotate (float dx, float dy) {
        // Subtracting dy makes an upward mouse movement lower the pitch angle, which tilts the
        // view upward.
        targetRotation.x = targetRotation.x - dy;
        targetRotation.y = targetRotation.y + dx;

        targetRotation.x = Mathf.Clamp (targetRotation.x, angleV_min, angleV_max);
        // C# % keeps the sign of the left operand, so -10 % 360 is -10, which the next step turns
        // into 350.
        targetRotation.y = targetRotation.y % 360;

        if (targetRotation.y < 0) {
            targetRotation.y = targetRotation.y + 360;
        }

        rotationText.text = "rotation: (" + ((int) targetRotation.x).ToString () + ", " + ((int) targetRotation.y).ToString () + ", " + ((int) targetRotation.z).ToString () + ")";
    }

    private void Velocity () {
        if (!isFlying) {
            // Gravity only builds up while not flying; in flight velocity.y stays where TryUp left
            // it.
            velocity += new Vector3 (0, gravity, 0) * Time.deltaTime;
        }
        controller.Move (velocity * Time.deltaTime);

        // Zeroing y on contact below stops gravity from building up speed while the player stands.
        if ((controller.collisionFlags & CollisionFlags.Below) != 0) {
            velocity.y = 0;
        }
        velocityText.text = "velocity: (" + ((int) velocity.x).ToString () + ", " + ((int) velocity.y).ToString () + ", " + ((int) velocity.z).ToString () + ")";
        collisionText.text = "collisionFlags: " + controller.collisionFlags.ToString ();
    }

    private void TryUp () {
        float detaTime = Time.time - lastUpTime;
        print ("TryUp:" + detaTime.ToString ());
        lastUpTime = Time.time;
        // Two presses closer together than flyDoubleTime toggle flight; every press resets
        // lastUpTime, so presses at 0, 0.3 and 0.6 s toggle twice.
        if (detaTime < flyDoubleTime) {
            if (isFlying) {
                isFlying = false;
            } else {
                isFlying = true;
                // Clearing vertical speed on entering flight stops a fall from carrying over into
                // flight.
                velocity.y = 0;
            }
            flyText.text = "fly: " + isFlying.ToString ();
        }

    }

    private void Jump () {
        // Holding up jumps again at most once per jumpRestTime, and only when grounded and not
        // flying.
        if (tryUp && Time.time - lastJumpTime > jumpRestTime) {
            if (isFlying || !IsGrounded ()) {
                return;
            }
            print ("jump");
            velocity += new Vector3 (0, jumpSpeed, 0);
            lastJumpTime = Time.time;
        }
    }

    private void Fly () {
        if (isFlying && tryUp) {
            // The body only yaws, so the transformed vertical step stays vertical.
            controller.Move (transform.TransformDirection (new Vector3 (0, flyVerticalSpeed * Time.deltaTime, 0)));
        }
        if (tryDowm) {
            controller.Move (transform.TransformDirection (new Vector3 (0, -flyVerticalSpeed * Time.deltaTime, 0)));
        }
    }

    private chunksBoundary findChunksInDistance (float distance) {
        float x0 = transform.position.x - distance;
        float x1 = transform.position.x + distance;
        float z0 = transform.position.z - distance;
        float z1 = transform.position.z + distance;
        // Floor on the low edge and Ceil on the high edge widen the range to whole chunks: x = 20
        // with distance 16 gives cx0 = 0 and cx1 = 3.
        int cx0 = Mathf.FloorToInt (x0 / 16f);
        int cx1 = Mathf.CeilToInt (x1 / 16f);
        int cz0 = Mathf.FloorToInt (z0 / 16f);
        int cz1 = Mathf.CeilToInt (z1 / 16f);
        return new chunksBoundary (cx0, cx1, cz0, cz1);
    }

    IEnumerator UpdateChunk () {
        while (true) {
            //更新卸载 遍历已加载区块
            chunksBoundary calcedCB = findChunksInDistance (loadDistance);
            // Unloading uses the wider unloadDistance and loading uses loadDistance, so a chunk
            // loaded at the edge is not dropped again as soon as the player steps back.
            chunksBoundary renderCB = findChunksInDistance (unloadDistance); // 可以保留区块的范围
            foreach (int[] cId in map.getLoadedChunks ()) {
                if (renderCB.cx0 <= cId[0] && cId[0] <= renderCB.cx1 && renderCB.cz0 <= cId[1] && cId[1] <= renderCB.cz1) {
                    continue;
                }
                map.unloadChunk (cId[0], cId[1]);
            }
            //更新卸载 遍历已计算未加载区块
            foreach (int[] cId in map.getOnlyCalcedChunks ()) {
                // Chunks that are only calculated are kept up to one chunk beyond the load square
                // and unloaded outside it.
                if (calcedCB.cx0 - 1 <= cId[0] && cId[0] <= calcedCB.cx1 + 1 && calcedCB.cz0 - 1 <= cId[1] && cId[1] <= calcedCB.cz1 + 1) {
                    continue;
                }
                map.unloadChunk (cId[0], cId[1]);
            }

            //更新加载 遍历可以加载的点
            for (int cx = calcedCB.cx0; cx <= calcedCB.cx1; cx ++) {
                for (int cz = calcedCB.cz0; cz <= calcedCB.cz1; cz ++) {
                    // Every chunk in the load square whose status is at or below TERRAIN_DATA is
                    // passed to loadChunk.
                    if (map.getChunkStatus (cx, cz) <= Map.ChunkStatus.TERRAIN_DATA) { // 该区块未加载
                        map.loadChunk (cx, cz);
                    }
                }
            }
            yield return new WaitForSeconds (0.1f);
        }
    }

    IEnumerator SaveInfo () {
        while (true) {
            // Writes the current state under the map's world name every 2 s.
            data.SavePlayerInfo (map.worldName, new Data.PlayerInfo (transform.position, targetRotation, velocity, isFlying));
            yield return new WaitForSeconds (2.0f);
        }
    }

    private void KeyboardMove () {
        float deltaPos;
        if (isFlying) {
            deltaPos = flyHorizontalSpeed;
        } else {
            // Sprint applies only on foot; flight always uses flyHorizontalSpeed.
            if (Input.GetKey (KeyCode.LeftControl)) {
                deltaPos = sprintSpeed;
            } else {
                deltaPos = walkSpeed;
            }
        }

        float deltaX = Input.GetAxis ("Horizontal") * deltaPos * Time.deltaTime;
        float deltaZ = Input.GetAxis ("Vertical") * deltaPos * Time.deltaTime;
        Vector3 delta = new Vector3 (deltaX, 0, deltaZ);
        Move (delta);

        // oldTryUp still includes last frame's jumpButton, so pressing Space while the on-screen
        // button is held gives no rising edge and no TryUp call.
        bool oldTryUp = tryUp;
        tryUp = Input.GetKey (KeyCode.Space);

        if (!oldTryUp && tryUp) {
            TryUp ();
        }
        tryUp = tryUp || jumpButton;

        tryDowm = (Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift));
    }

    private void MouseRotation () {
        float mouseX = Input.GetAxis ("Mouse X");
        float mouseY = Input.GetAxis ("Mouse Y");
        Rotate (mouseX * mouseSensitivity, mouseY * mouseSensitivity);
    }

    private void MouseDown () {
        // Comparing with the previous frame's button state makes each click act once, on the frame
        // the button goes down.
        if (!mouseLeftDown && Input.GetMouseButton (0)) {
            if (Physics.Raycast (cam.GetComponent<Camera>().ScreenPointToRay (Input.mousePosition), out RaycastHit hit, methodDistance)) {
                GameObject hitGameObject = hit.collider.gameObject;
                if (hitGameObject.tag != "Block") {
                    return;
                }
                Vector3 position = hitGameObject.transform.position;
                map.deleteBlock ((int) (position.x), (int) (position.y), (int) (position.z));
                map.updateRound ((int) (position.x), (int) (position.y), (int) (position.z));
                OperateText.text = "Operate: Destroy(" + position.x.ToString () + "," + position.y.ToString () + "," + position.z.ToString () + ")";
            }
        }
        if (!mouseRightDown && Input.GetMouseButton (1)) {
            if (Physics.Raycast (cam.GetComponent<Camera>().ScreenPointToRay (Input.mousePosition), out RaycastHit hit, methodDistance)) {
                GameObject hitGameObject = hit.collider.gameObject;
                if (hitGameObject.tag != "Block") {
                    return;
                }
                // Adding the hit normal picks the empty cell next to the clicked face.
                Vector3 position = hitGameObject.transform.position + hit.normal;
                // Placement is refused in the player's own cell and in the cell one unit below it,
                // so a block is never placed where the player stands.
                if(Vector3.Distance(transform.position,position) <= 1.0f){
                    return;
                }
                if(Vector3.Distance(transform.position + Vector3.down,position) <= 1.0f){
                    return;
                }
                map.addBlock (Map.STONE, (int) (position.x), (int) (position.y), (int) (position.z));
                map.updateRound ((int) (position.x), (int) (position.y), (int) (position.z));
                OperateText.text = "Operate: Place(" + position.x.ToString () + "," + position.y.ToString () + "," + position.z.ToString () + ") Stone";
            }
        }

        mouseLeftDown = Input.GetMouseButton (0);
        mouseRightDown = Input.GetMouseButton (1);
    }

    //记录输入状态
    private void TouchUpdate () {
        foreach (Touch touch in Input.touches) {
            switch (touch.phase) {
                case TouchPhase.Began:
                    // A touch's side is decided once, by where it began.
                    if (touch.position.x < Screen.width / 2) {
                        Finger fingerLeft = new Finger (touch.fingerId, touch.position);
                        leftFingers.Add (fingerLeft);
                    } else {
                        Finger fingerRight = new Finger (touch.fingerId, touch.position);
                        rightFingers.Add (fingerRight);
                    }
                    break;
                case TouchPhase.Moved:
                    for (int i = 0; i < leftFingers.Count; i++) {
                        if (leftFingers[i].id == touch.fingerId) {
                            Finger fingerLeft = leftFingers[i];
                            fingerLeft.status = TouchPhase.Moved;
                            fingerLeft.pos = touch.position;
                            fingerLeft.delta = touch.deltaPosition;
                            // Writing back is needed because leftFingers[i] returns a copy of the
                            // struct.
                            leftFingers[i] = fingerLeft;
                            break;
                        }
                    }
                    for (int i = 0; i < rightFingers.Count; i++) {
                        if (rightFingers[i].id == touch.fingerId) {
                            Finger fingerRight = rightFingers[i];
                            fingerRight.status = TouchPhase.Moved;
                            fingerRight.pos = touch.position;
                            fingerRight.delta = touch.deltaPosition;
                            rightFingers[i] = fingerRight;
                            break;
                        }
                    }
                    break;
                case TouchPhase.Stationary:
                    for (int i = 0; i < leftFingers.Count; i++) {
                        if (leftFingers[i].id == touch.fingerId) {
                            Finger fingerLeft = leftFingers[i];
                            fingerLeft.status = TouchPhase.Stationary;
                            fingerLeft.pos = touch.position;
                            fingerLeft.delta = touch.deltaPosition;
                            leftFingers[i] = fingerLeft;
                            break;
                        }
                    }
                    for (int i = 0; i < rightFingers.Count; i++) {
                        if (rightFingers[i].id == touch.fingerId) {
                            Finger fingerRight = rightFingers[i];
                            fingerRight.status = TouchPhase.Stationary;
                            fingerRight.pos = touch.position;
                            fingerRight.delta = touch.deltaPosition;
                            rightFingers[i] = fingerRight;
                            break;
                        }
                    }
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    for (int i = 0; i < leftFingers.Count; i++) {
                        if (leftFingers[i].id == touch.fingerId) {
                            leftFingers.RemoveAt (i);
                            break;
                        }
                    }
                    for (int i = 0; i < rightFingers.Count; i++) {
                        if (rightFingers[i].id == touch.fingerId) {
                            rightFingers.RemoveAt (i);
                            break;
                        }
                    }
                    break;
            }
        }
        touchLeftUpdate();
        touchRightUpdate();
    }

    private void touchLeftUpdate () {
        //隐藏虚拟摇杆
        if (leftFingers.Count == 0) {
            // Moving by a zero delta still refreshes the position and chunk text.
            joystick.SetActive (false);
            Move (new Vector3 (0, 0, 0));
            return;
        }

        joystick.SetActive (true);

        //找到先按下的id
        float minT0 = float.PositiveInfinity;
        // The joystick base sits where the earliest left finger went down, while the stick follows
        // the newest finger.
        Vector2 pos0 = new Vector2 (0, 0);
        foreach (Finger finger in leftFingers) {
            if (finger.t0 < minT0) {
                minT0 = finger.t0;
                pos0 = finger.pos0;
            }
        }
        // Pixels are scaled into canvas units: with a 1920-pixel-wide screen and a 960-wide
        // canvas, x = 480 becomes 240.
        var joystickCenter = new Vector2 (pos0.x / Screen.width * canvasRT.rect.width, pos0.y / Screen.height * canvasRT.rect.height); // 按下的那个点的位置转换后
        (joystick.GetComponent<RectTransform> ()).anchoredPosition = joystickCenter;


        //找到最新的id
        float maxT0 = float.NegativeInfinity;
        Vector2 pos = pos0;
        foreach (Finger finger in leftFingers) {
            if (finger.t0 > maxT0) {
                maxT0 = finger.t0;
                pos = finger.pos;
            }
        }
        
        Vector2 stickPos = new Vector2 (pos.x / Screen.width * canvasRT.rect.width, pos.y / Screen.height * canvasRT.rect.height);
        stickPos = stickPos - joystickCenter;
        

        float speed = walkSpeed;
        float sqrMagnitude = stickPos.sqrMagnitude;
        float r2 = joystickRadius * joystickRadius;
        // The sprint test runs before the clamp, so dragging beyond twice joystickRadius (100
        // canvas units by default) sprints even though the stick drawing stops at the radius.
        if (sqrMagnitude > 4*r2) {
            speed = sprintSpeed;
        }
        if (stickPos.sqrMagnitude > r2) {
            stickPos = stickPos.normalized * joystickRadius; // 控制摇杆的活动范围在一个圈内
        }

        (stick.GetComponent<RectTransform> ()).anchoredPosition = stickPos;

        Vector3 deltaPos = new Vector3 (0, 0, 0);
        // Dividing by 50 makes a full deflection at the default radius move at speed units per
        // second: stick (50, 0) at walkSpeed 3 and a 0.02 s frame gives x = 0.06.
        deltaPos.x = stickPos.x / 50 * speed * Time.deltaTime;
        deltaPos.z = stickPos.y / 50 * speed * Time.deltaTime;
        Move (deltaPos);
    }

    private void touchRightUpdate () {
        //视角静止
        if (rightFingers.Count == 0) {
            // Rotating by zero still refreshes the rotation text.
            Rotate (0, 0);
            return;
        }

        //找到最新id
        float maxT0 = float.NegativeInfinity;
        Vector2 delta = new Vector2 (0, 0);
        for (int i = 0; i < rightFingers.Count; i++) {
            Finger finger = rightFingers[i];

            //找到最新视角
            if (finger.t0 > maxT0) {
                maxT0 = finger.t0;
                // Only the newest finger's last per-frame delta turns the view; older fingers do
                // not affect looking.
                delta = finger.delta;
            }

            //过远无效
            if (finger.vaild) {
                // A finger that has moved more than maxValidDelta pixels from its start is marked
                // not valid and written back into the list.
                if ((finger.pos - finger.pos0).sqrMagnitude > maxValidDelta * maxValidDelta) {
                    finger.SetVaild (false);
                    rightFingers[i] = finger;
                }
            }
        }

        Rotate (delta.x * touchSensitivity, delta.y * touchSensitivity);
    }

    /// <summary>
    /// Called by the on-screen jump button; it holds tryUp without TryUp, so the button can jump
    /// but never toggles flight.
    /// </summary>
    public void JumpButtonDown () {
        jumpButton = true;
    }

    /// <summary>
    /// Once the button is released, it stops holding tryUp from the next KeyboardMove on.
    /// </summary>
    public void JumpButtonUp () {
        jumpButton = false;
    }
}
