/*
 * Holds one step of a dialogue: its id, the id of the step that follows, the text to show, and
 * optionally an emotional state with a portrait name looked up from that state. Nodes point to
 * each other by id rather than by reference, so a caller must resolve NextID to the next node
 * itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using SpaceGame.Entities;

namespace SpaceGame.Dialogue {
    class DialogueNode {
        private int _dialogueNodeId;
        /// <summary>
        /// A value of -1 marks the end of a chain; see HasNextNode.
        /// </summary>
        private int _nextDialogueNodeId;

        private string _message;

        private string _portraitName;
        private AIEmotionalStateType _aiEmotionalStateType;

        public DialogueNode(int dialogueNodeId, int nextDialogueNodeId, string message, AIEmotionalStateType aiEmotionalStateType) {
            _dialogueNodeId = dialogueNodeId;
            _nextDialogueNodeId = nextDialogueNodeId;
            _message = message;
            _aiEmotionalStateType = aiEmotionalStateType;
            // The portrait name is looked up once, here; assigning AIEmotionalStateType later
            // leaves PortraitName unchanged.
            _portraitName = AIEntity.GetPortraitNameByEmotionalState(_aiEmotionalStateType);
        }

        /// <summary>
        /// This overload leaves the emotional state at the enum's default value and PortraitName
        /// null.
        /// </summary>
        public DialogueNode(int dialogueNodeId, int nextDialogueNodeId, string message) {
            _dialogueNodeId = dialogueNodeId;
            _nextDialogueNodeId = nextDialogueNodeId;
            _message = message;
        }

        // properties ************************************************************************
        public int ID {
            get { return _dialogueNodeId; }
            set { _dialogueNodeId = value; }
        }

        public int NextID {
            get { return _nextDialogueNodeId; }
            set { _nextDialogueNodeId = value; }
        }

        public string Message {
            get { return _message; }
            set { _message = value; }
        }

        public string PortraitName {
            get { return _portraitName; }
            set { _portraitName = value; }
        }

        public AIEmotionalStateType AIEmotionalStateType {
            get { return _aiEmotionalStateType; }
            set { _aiEmotionalStateType = value; }
        }

        /// <summary>
        /// Only -1 ends the chain; any other value, including other negative numbers, counts as
        /// having a next node.
        /// </summary>
        public bool HasNextNode() {
            if (_nextDialogueNodeId == -1)
                return false;
            return true;
        }
    }
}
