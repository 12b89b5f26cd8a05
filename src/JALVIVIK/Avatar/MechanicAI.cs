/*
 * Scripted mechanic NPC. Start fills a queue from a fixed ';'-separated script in which each
 * command token, "Go_to" or "Fix", is followed by its target node or animation name. Update takes
 * a new command only while none is running, and it holds a Go_to at the head until the pathfinder
 * reports a connected car. Ai starts the command and sets underCommand; after that, NavigateAI or
 * Fixing runs each frame until it clears the flag. Navigation steers a LocoAnimator along an A*
 * node path, and fixing switches the avatar to mechanic mode and plays one AnimType for 9 seconds.
 * Car "Changed" events reconnect the pathfinder.
 */
using System;
using JALVIVIK.Avatar.Animation;
using JALVIVIK.DirtyRace;
using UnityEngine;

namespace JALVIVIK.Avatar {
    using Queue = System.Collections.Queue;

    public class MechanicAI : MonoBehaviour {

        public Transform[] waypoints;
        public GameObject nodes, edges, temp;
        public string startPosition = "Tools";

        private float distance = 0.7f;
        private string targetNode;
        private string currentCommand;
        /// <summary>
        /// Tokens come in pairs, a command followed by its argument; Ai dequeues the argument
        /// itself, so an odd token count would misalign the pairs.
        /// </summary>
        private string testCommand = "Go_to;Door;Go_to;RRWheel;Fix;RRWheel;Go_to;Tools;Go_to;Motor;Fix;Motor;Go_to;Trunk;Fix;Trunk;Go_to;Tools";

        /// <summary>
        /// A non-generic queue; entries are read back with ToString.
        /// </summary>
        Queue que = new Queue();

        public Pathfinding pathfinder;

        /// <summary>
        /// True while a command is in progress; Update dequeues only while it is false.
        /// </summary>
        private bool underCommand = false;

        /// <summary>
        /// Node where the last move finished; SetEndpoints uses it as the start of the next path.
        /// </summary>
        private Node lastPosition;
        private Node start;
        private Node end;
        private Node[] way;
        /// <summary>
        /// Index into way of the node currently being walked to; it starts at 1 for each new path.
        /// </summary>
        private int wayProgression;
        private Node nodeTo;
        private string anim;
        private bool reached;

        private bool turn = false;

        private MechanicAvatar npc;
        private LocoAnimator locoAnimator;
        private MechanicAnimator mechanicAnimator;
        /// <summary>
        /// Takes each enabled LocoAnimator in turn, so if several are enabled the last one wins. It
        /// rebinds the component to its own Animator, which reassigns the controller, and applies
        /// this NPC's easing settings. It leaves the field unchanged when none is enabled.
        /// </summary>
        public void ResetLocoAnimator() {
            Component[] comp = gameObject.GetComponents<LocoAnimator>();
            foreach(LocoAnimator lc in comp) {
                if(lc.enabled) {
                    locoAnimator = lc;
                    locoAnimator.BindAnimator(lc.animator);
                    locoAnimator.smoothData = true;
                    locoAnimator.speedSensitivity = 0.05f;
                    locoAnimator.directionSensitivity = 0.1f;
                    locoAnimator.strafeSensitivity = 0.05f;
                    locoAnimator.directionDump = 0.01f;
                }
            }
        }

        /// <summary>
        /// As with the loco lookup, the last enabled component wins and the field stays as it was
        /// when none is enabled.
        /// </summary>
        public void ResetMechanicAnimator() {
            Component[] comp = gameObject.GetComponents<MechanicAnimator>();
            foreach(MechanicAnimator lc in comp) {
                if(lc.enabled) {
                    mechanicAnimator = lc;
                    mechanicAnimator.BindAnimator(lc.animator);
                }
            }
        }

        // Start is called before the first frame update
        void Start() {
            npc = GetComponent < MechanicAvatar > ();

            if(npc == null) {
                // A MechanicAvatar on the same object is required; without one, Start throws.
                throw new ArgumentNullException("Missing NPC in " + name + ", the AI gameObject needs to have NPC component!");
            }

            ResetLocoAnimator();

            pathfinder = new Pathfinding(nodes, edges, temp);

            // The start position must name a child of Nodes or of FixingNodes; Nodes is tried
            // first.
            GameObject startNode = GameObject.Find("Nodes/" + startPosition);
            lastPosition = startNode != null ? startNode.GetComponent < Node > () : null;

            if(lastPosition == null) {
                lastPosition = GameObject.Find("FixingNodes/" + startPosition).GetComponent < Node > ();
            }

            npc.SetTransform(lastPosition.transform);

            // The queue is filled only once, so after the last command Update has nothing more to
            // do.
            String[] testCommands = testCommand.Split(';');

            for(int i = 0; i < testCommands.Length; i++)
                que.Enqueue(testCommands[i]);
        }

        private void OnEnable() {
            ResetLocoAnimator();
            // The subscription here is balanced by the removal in OnDisable, so re-enabling never
            // adds a second handler.
            GM.OnCarEvent += ProcessCarEvent;
        }

        // Update is called once per frame
        void Update() {

            if(!underCommand) {
                if(que.Count > 0) {
                    // A waiting Go_to stays at the head without being dequeued, so no later
                    // command can overtake it.
                    if(que.Peek().ToString() == "Go_to" && !pathfinder.carConnected) {
                        return;
                    }

                    currentCommand = que.Dequeue().ToString();
                    Ai();
                }
                else {
                    return;
                }
            }
            else {
                if(currentCommand == "Go_to") {
                    NavigateAI();
                }
                else if(currentCommand == "Fix") {
                    Fixing();
                }
            }
        }

        /// <summary>
        /// A fix ends once the mechanic animator reports Idle, which GoToIdle sets 9 seconds after
        /// the Fix started. It does nothing unless the avatar's AI type is NPC.
        /// </summary>
        private void Fixing() {

            if(mechanicAnimator == null) {
                ResetMechanicAnimator();
            }

            if(npc.aiType != CPAvatar.AIType.NPC || mechanicAnimator == null)
                return;

            if(mechanicAnimator.Idle == true) {
                underCommand = false;
            }
        }

        private void GoToIdle() {
            mechanicAnimator.Idle = true;
        }

        /// <summary>
        /// Distance is measured on the XZ plane only. angle1 is the signed yaw from the character
        /// to the next node, and angle2 is the yaw difference to the end node's own facing. After a
        /// path starts, turn holds the NPC in place until it faces within 3 degrees of the first
        /// hop.
        /// </summary>
        private void NavigateAI() {

            if(locoAnimator == null) {
                ResetLocoAnimator();
            }

            if(npc.aiType != CPAvatar.AIType.NPC || locoAnimator == null)
                return;

            bool turning = false;

            var objPos = new Vector3(nodeTo.transform.position.x, 0, nodeTo.transform.position.z);
            var npcPos = new Vector3(npc.character.transform.position.x, 0, npc.character.transform.position.z);
            var distance = Vector3.Distance(objPos, npcPos);

            var relativePos = Quaternion.LookRotation(nodeTo.transform.position - npc.character.transform.position);

            float angle1 = GetSignedAngle(npc.character.transform.rotation, relativePos);
            float angle2 = GetSignedAngle(npc.character.transform.rotation, end.transform.rotation);

            if(turn) {
                turning = true;

                if(Mathf.Abs(angle1) < 3f) {
                    turn = false;
                }
            }

            // Within 0.7 of a node: at the end node the NPC first turns until within 5 degrees of
            // the end's facing, then snaps onto it and finishes. At any other node it advances to
            // the next one and re-aims.
            if(distance < 0.7f && !turn) {
                if(nodeTo == end) {
                    reached = true;

                    if(Mathf.Abs(angle2) > 5f) {
                        angle1 = angle2;

                        turning = true;
                    }
                    else {
                        PositionNPC(end);

                        lastPosition = end;

                        underCommand = false;

                        locoAnimator.Speed = 0f;
                        locoAnimator.Stop = true;

                        return;
                    }

                }
                else {
                    // This relies on the end node being reached before wayProgression passes the
                    // last element of way.
                    wayProgression++;
                    nodeTo.next = false;

                    nodeTo = way[wayProgression];
                    nodeTo.next = true;
                    relativePos = Quaternion.LookRotation(nodeTo.transform.position - npc.character.transform.position);
                    angle1 = GetSignedAngle(npc.character.transform.rotation, relativePos);
                }
            }
            else {
                // If the NPC drifts beyond 0.7 while aligning at the end, it is snapped back onto
                // the end node.
                if(reached && distance > 0.7f) {
                    PositionNPC(end);
                    reached = false;
                }
            }

            float turnAxis = 0;

            // Bands by signed angle: within 7 degrees gives 0, over 7 up to 30 gives ±0.1, and
            // from 30 to 180 gives ±0.7. For example, 45 gives 0.7, exactly 30 gives 0.7 and
            // exactly -30 gives -0.1.
            if(angle1 > 7f && angle1 < 30f) {
                turnAxis = 0.1f;
            }
            else if(angle1 >= 30f && angle1 <= 180f) {
                turnAxis = 0.7f;
            }
            else if(angle1 < -7f && angle1 >= -30f) {
                turnAxis = -0.1f;
            }
            else if(angle1 < -30f && angle1 >= -180f) {
                turnAxis = -0.7f;
            }
            else {
                turnAxis = 0f;
            }


            // The Speed setter eases by 0.05 per call, so walking from rest reaches 0.2 after four
            // frames.
            locoAnimator.Speed = 0.2f;
            locoAnimator.Stop = false;

            // Beyond 80 degrees either way the NPC stops and turns in place at ±0.8.
            if(angle1 > 80f || angle1 < -80f) {
                locoAnimator.Speed = 0f;
                locoAnimator.Stop = true;

                if(angle1 < -80f)
                    turnAxis = -0.8f;
                else
                    turnAxis = 0.8f;
            }

            if(turning) {
                locoAnimator.Speed = 0f;
                locoAnimator.Stop = true;
            }

            // Two stages of easing apply. Lerp moves 20% of the way toward turnAxis, and the
            // Direction setter then caps the change at 0.1. When Stop was just set, Direction
            // starts from 0, so lerp(0, 0.8, 0.2) = 0.16 is capped to 0.1.
            locoAnimator.Direction = Mathf.Lerp(locoAnimator.Direction, turnAxis, 0.2f);
        }

        private void Ai() {
            switch(currentCommand) {

                case "Go_to":
                //Pathfinding
                targetNode = que.Dequeue().ToString();
                SetEndpoints();

                // When the NPC is already at the target, no command starts and only the position
                // is recorded.
                if(start != end) {
                    underCommand = true;

                    if(!pathfinder.carConnected) {
                        return;
                    }

                    npc.Mode = MechanicAvatar.Modes.LOCO;
                    ResetLocoAnimator();

                    pathfinder.Astar(start, end);

                    // way[1] is taken as the first hop, and end.target marks the destination node.
                    way = pathfinder.stack.ToArray();

                    nodeTo = way[1];
                    nodeTo.next = true;
                    end.target = true;

                    wayProgression = 1;
                    reached = false;
                    // Every path begins with an in-place turn toward the first hop.
                    turn = true;
                }
                else {
                    lastPosition = end;
                }
                break;

                case "Fix":
                //MechanicAnimator
                underCommand = true;

                // Setting Mode makes the avatar reset its animator before the mechanic component
                // is bound. An unknown name maps to None, which the animator treats as non-idle.
                anim = que.Dequeue().ToString();

                npc.Mode = MechanicAvatar.Modes.MECHANIC;
                ResetMechanicAnimator();
                mechanicAnimator.Anim = mechanicAnimator.GetAnimType(anim);
                // The 9-second Invoke is what eventually lets Fixing finish the command.
                Invoke("GoToIdle", 9f);
                break;

                case "Idle":
                // Nothing in this class clears underCommand for Idle, and Update then handles only
                // Go_to and Fix, so an Idle command stops all later commands.
                underCommand = true;
                break;

                default:
                break;
            }
        }

        /// <summary>
        /// This moves the node object itself to this object's height and then gives its transform
        /// to the avatar, so the node keeps the new y afterward.
        /// </summary>
        private void PositionNPC(Node node) {
            //set the NPC position
            var objTransform = node.transform;

            float newY = gameObject.transform.position.y;
            var tempPos = objTransform.position;

            tempPos.y = newY;
            objTransform.position = tempPos;

            npc.SetTransform(objTransform);
        }

        /// <summary>
        /// A match under Nodes overrides one under FixingNodes. If neither exists, end keeps its
        /// value from the previous call, so the null check stops only a lookup that has never
        /// succeeded.
        /// </summary>
        private void SetEndpoints() {

            if(GameObject.Find("FixingNodes/" + targetNode)) {
                end = GameObject.Find("FixingNodes/" + targetNode).GetComponent < Node > ();
            }

            if(GameObject.Find("Nodes/" + targetNode)) {
                end = GameObject.Find("Nodes/" + targetNode).GetComponent < Node > ();
            }

            if(end == null) {
                return;
            }

            start = lastPosition;
        }

        /// <summary>
        /// Compares the yaw of the two forward vectors, and DeltaAngle returns the shortest signed
        /// difference. For example, yaws 170 and -170 give 20, and a positive result means the
        /// target lies clockwise from the current facing when seen from above.
        /// </summary>
        private float GetSignedAngle(Quaternion q1, Quaternion q2) {
            Vector3 v1 = q1 * Vector3.forward;
            Vector3 v2 = q2 * Vector3.forward;

            // Get angle in radians
            float rad1 = Mathf.Atan2(v1.x, v1.z);
            float rad2 = Mathf.Atan2(v2.x, v2.z);

            // Convert to degrees
            float deg1 = rad1 * Mathf.Rad2Deg;
            float deg2 = rad2 * Mathf.Rad2Deg;

            return Mathf.DeltaAngle(deg1, deg2);
        }

        private void ProcessCarEvent(string eventName, string data) {
            // Only the "Changed" event is handled, and the data argument is not used.
            if(eventName == "Changed") {
                pathfinder.ConnectCar();
            }
        }

        void OnDisable() {
            GM.OnCarEvent -= ProcessCarEvent;
        }
    }
}
