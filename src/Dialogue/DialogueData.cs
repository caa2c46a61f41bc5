/*
 * Stores dialogue nodes keyed by integer id; GetNode returns null for an unknown id, while adding
 * an id that is already present throws from Dictionary.Add.
 */
using System.Collections.Generic;

namespace SpaceGame.Dialogue
{
  class DialogueData
  {
    private Dictionary<int, DialogueNode> _dialogueNodes = new Dictionary<int, DialogueNode>();

    public DialogueData()
    {
    }

    public void AddNode(DialogueNode dialogueNode, int dialogueNodeId)
    {
      _dialogueNodes.Add(dialogueNodeId, dialogueNode);
    }

    public DialogueNode GetNode(int dialogueId)
    {
      if (_dialogueNodes.ContainsKey(dialogueId))
      {
        return _dialogueNodes[dialogueId];
      }

      return null;
    }
  }
}
