/*
 * Keeps one static list of active dialogue boxes, shared across the program, that the game
 * updates, draws and hit-tests; a box is removed once it reports IsDead after its own update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace SpaceGame.Dialogue
{
  class DialogueHandler
  {
    private static List<DialogueBox> _curDialogues = new List<DialogueBox>();

    public static void Update(GameTime gameTime)
    {
      int count = _curDialogues.Count;
      // Walks backwards so RemoveAt does not shift the boxes still to be visited.
      for (int i = count - 1; i >= 0; i--)
      {
        _curDialogues[i].Update(gameTime);
        if (_curDialogues[i].IsDead)
        {
          _curDialogues.RemoveAt(i);
        }
      }
    }

    public static void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
    {
      foreach (DialogueBox dialogue in _curDialogues)
      {
        dialogue.Draw(spriteBatch, screenGameFieldPosition);
      }
    }

    public static void AddDialogue(DialogueBox dialogue)
    {
      _curDialogues.Add(dialogue);
    }

    public static DialogueBox GetDialogueBoxAtPoint(Vector2 globalPosition)
    {
      // Returns the earliest-added box that contains the point, or null.
      foreach (DialogueBox box in _curDialogues)
      {
        if (box.IsAtPoint(globalPosition))
        {
          return box;
        }
      }

      return null;
    }
  }
}
