using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.States;

namespace SpaceGame.UI.Menus
{
    /// <summary>
    /// Start menu page for joining a game that another player hosts. The host's address is typed
    /// (characters come from EventInput) and shows in the box; Enter asks whether to join it, and
    /// on yes the start menu joins.
    /// </summary>
    class JoinGameMenu : Menu
    {
        private static int _boxWidth = 300;
        private static int _boxHeight = 100;

        private StartMenuState _startMenuState;
        private TextOptionBox _addressBox;
        private string _address = "";

        public JoinGameMenu(StartMenuState startMenuState)
        {
            _startMenuState = startMenuState;
            ShowAddress();

            EventInput.CharEntered += CharEntered;
            EventInput.KeyDown += KeyDown;
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            _baseMenuBounds = new Rectangle(0, 0, _boxWidth, _boxHeight);
        }

        /// <summary>
        /// The box's one line is the address typed so far, with a cursor after it.
        /// </summary>
        private void ShowAddress()
        {
            _addressBox = new TextOptionBox(Vector2.Zero, _boxWidth, _boxHeight, "Host Address");
            _addressBox.AddTextOption(_address + "_");
        }

        /// <summary>
        /// A host name or an IP address: letters, digits, '.' and '-'.
        /// </summary>
        private void CharEntered(object sender, CharacterEventArgs e)
        {
            char c = e.Character;
            if (char.IsLetterOrDigit(c) || c == '.' || c == '-')
            {
                _address += c;
                ShowAddress();
            }
        }

        private void KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Back && _address.Length > 0)
            {
                _address = _address.Substring(0, _address.Length - 1);
                ShowAddress();
            }
            else if (e.KeyCode == Keys.Enter && _address.Length > 0 && !_startMenuState.IsPromptOpen)
            {
                string address = _address;
                _startMenuState.ShowPrompt("Join the game at " + address + "?",
                    (s, args) => _startMenuState.JoinGame(address), null);
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _addressBox.Update(gameTime, _position);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            _addressBox.Draw(spriteBatch, _position);
        }

        public override void CleanUp()
        {
            base.CleanUp();

            EventInput.CharEntered -= CharEntered;
            EventInput.KeyDown -= KeyDown;
        }
    }
}
