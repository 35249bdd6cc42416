/*
 * Implements an in-game text console drawn over the top part of the screen, toggled with F1 or
 * with gamepad Back plus Start. Each Update polls the keyboard and gamepad in CheckInput and adds
 * at most one key to a command string per frame. Enter or the on-screen keyboard logs that string
 * and runs the delegates registered under its first word. Output and commands go into a log of up
 * to 1000 entries that is reused as a ring once full. FillBuffer copies the ten lines in view,
 * given the scroll offset, into buffer, which Draw renders over a copy of the back buffer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace UnleashedEngine2D.Components
{
    internal class XboxWinConsole : Console
    {
        private event EventHandler showHandler;

        public override event EventHandler onShow
        {
            add { showHandler += value; }
            remove { showHandler -= value; }
        }

        private event EventHandler hideHandler;

        public override event EventHandler onHide
        {
            add { hideHandler += value; }
            remove { hideHandler -= value; }
        }

        /// <summary>
        /// Number of log entries kept; once it is reached, AddToLog overwrites the oldest slot
        /// instead of growing the list.
        /// </summary>
        private const int MaxLogCapacity = 1000;
        /// <summary>
        /// Number of log lines shown at once; FillBuffer always fills buffer to exactly this many.
        /// </summary>
        private const int MaxLines = 10;
        /// <summary>
        /// Seconds between scroll steps while Up or DPadUp is held, because scrolling is not
        /// edge-triggered.
        /// </summary>
        private const float scrollInterval = 0.1f;
        /// <summary>
        /// Left margin in pixels for every drawn text line.
        /// </summary>
        private const float xSpace = 10;

        /// <summary>
        /// Maps a command name to its handlers; registering a name again combines the delegates, so
        /// all of them run in order. Lookup uses the default case-sensitive comparer.
        /// </summary>
        private readonly Dictionary<string, Action<string, string[], Console>> commandsMap =
            new Dictionary<string, Action<string, string[], Console>>();

        /// <summary>
        /// Help text per command name, printed by HELP; a later registration that includes help
        /// replaces the earlier text.
        /// </summary>
        private readonly Dictionary<string, string> helpsMap = new Dictionary<string, string>();
        /// <summary>
        /// Set once the log has wrapped; from then on FillBuffer indexes the log as a ring relative
        /// to logPosition.
        /// </summary>
        private bool overflow = false;

        /// <summary>
        /// Text typed so far, without the prompt prefix; it is cleared after each execution.
        /// </summary>
        private string command = "";

        private ContentManager content;
        private Texture2D texture;
        private SpriteBatch batch;
        private SpriteFont font;

        /// <summary>
        /// Whether the console is shown; while false, Draw renders nothing and CheckInput ignores
        /// every key except the toggle.
        /// </summary>
        private bool active;
        private int width;
        /// <summary>
        /// Height in pixels of the tinted console area: half the viewport height minus 100, e.g.
        /// 260 for a 720-pixel viewport.
        /// </summary>
        private int height;

        private string prefix = ">";
        private string line = "------------\n";
        private string logPrefix = "--> ";
        private string message = "Type HELP to begin";

        private List<string> log = new List<string>(MaxLogCapacity);
        /// <summary>
        /// The MaxLines entries currently in view, oldest first; FillBuffer rebuilds it after each
        /// log change or scroll step.
        /// </summary>
        private List<string> buffer = new List<string>(MaxLines);

        /// <summary>
        /// Keyboard states of this frame and the previous one; comparing them finds the frame a key
        /// goes down.
        /// </summary>
        private KeyboardState currKey;
        private KeyboardState prevKey;
        private GamePadState prevPad;

        /// <summary>
        /// Letter and punctuation keys accepted as command text; their enum names give the typed
        /// text.
        /// </summary>
        private readonly Keys[] keys =
            {
                Keys.A, Keys.B, Keys.C, Keys.D, Keys.E, Keys.F, Keys.G, Keys.H, Keys.I,
								Keys.J, Keys.K, Keys.L, Keys.M, Keys.N, Keys.O, Keys.P, Keys.Q, Keys.R, Keys.S,
								Keys.T, Keys.U, Keys.V, Keys.W, Keys.X, Keys.Y, Keys.Z, Keys.OemMinus, Keys.OemComma
            };

        private readonly Keys[] numKeys = {Keys.D0,Keys.D1,Keys.D2,Keys.D3,Keys.D4,
                               Keys.D5,Keys.D6,Keys.D7,Keys.D8,Keys.D9,};
        /// <summary>
        /// Scroll offset from the newest line: 0 shows the latest entries, and each Up step lowers
        /// it by one, down to -(log.Count - MaxLines).
        /// </summary>
        private int scroll;

        /// <summary>
        /// Countdown until the next scroll step is allowed; Update subtracts the elapsed time, so
        /// it can go below zero.
        /// </summary>
        private TimeSpan timeToScroll = TimeSpan.Zero;
        /// <summary>
        /// Index of the newest log entry; it starts at -1 so that the first AddToLog lands at index
        /// 0.
        /// </summary>
        private int logPosition = -1;

        public XboxWinConsole(Game game)
            : base(game)
        {
            content = new ContentManager(game.Services, "Content");

            // HELP is registered with help text, so it lists itself like any other command.
            AddCommand("HELP", "You are using this command=D", HelpCommand);
        }

        /// <summary>
        /// Writes one line per registered command, using its help text or a fallback message when
        /// none was given.
        /// </summary>
        void HelpCommand(string cmd, string[] args, Console console)
        {
            foreach (var keyValuePair in commandsMap)
            {
                if (helpsMap.ContainsKey(keyValuePair.Key))
                {
                    WriteLine(keyValuePair.Key + ": " + helpsMap[keyValuePair.Key]);
                }
                else
                {
                    WriteLine(keyValuePair.Key + ": Help isn't available for this command");
                }
            }
        }
        /// <summary>
        /// Adds a handler without help text; an existing name keeps its help and gains the extra
        /// handler.
        /// </summary>
        public override void AddCommand(string command, Action<string, string[], Console> action)
        {
            if (commandsMap.ContainsKey(command))
            {
                commandsMap[command] += action;
                return;
            }
            commandsMap.Add(command, action);
        }

        public override void AddCommand(string command, string helpMessage, Action<string, string[], Console> action)
        {
            if (commandsMap.ContainsKey(command))
            {
                commandsMap[command] += action;
                helpsMap[command] = helpMessage;
                return;
            }
            commandsMap.Add(command, action);
            helpsMap.Add(command, helpMessage);
        }

        /// <summary>
        /// Seeds the log with the greeting so the first view shows it, then listens for engine
        /// resolution changes; base.Initialize comes last and, in XNA, also calls LoadContent.
        /// </summary>
        public override void Initialize()
        {
            AddToLog(message);
            FillBuffer();

            UnleashedEngine.Instance.OnScreenResolutionChanged += OnViewportChange;

            base.Initialize();
        }

        /// <summary>
        /// Prefixes output with logPrefix so it stands apart from echoed commands, and refreshes
        /// the view at once.
        /// </summary>
        public override void WriteLine(string str)
        {
            AddToLog(logPrefix + str);
            FillBuffer();
        }

        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            font = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteFont>("consoleFont");

            // Subscribing here as well means both window resizes and the engine's resolution event
            // rebuild the texture through OnViewportChange.
            Game.Window.ClientSizeChanged += OnViewportChange;


            // The texture matches the viewport so that Draw can copy the whole back buffer into it
            // each frame.
            texture = new Texture2D(GraphicsDevice, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, false,
                                    GraphicsDevice.DisplayMode.Format);

            width = GraphicsDevice.Viewport.Width;
            height = GraphicsDevice.Viewport.Height / 2 - 100;

            base.LoadContent();
        }

        /// <summary>
        /// Recreates the capture texture and recomputes the console area whenever the viewport size
        /// changes; the old texture is replaced, not resized.
        /// </summary>
        private void OnViewportChange(object sender, EventArgs e)
        {
            texture = new Texture2D(GraphicsDevice, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, false,
                                    GraphicsDevice.DisplayMode.Format);

            width = GraphicsDevice.Viewport.Width;
            height = GraphicsDevice.Viewport.Height / 2 - 100;
        }

        /// <summary>
        /// Rebuilds buffer with exactly MaxLines entries in one of three cases: a wrapped ring log,
        /// a linear log longer than MaxLines, or a short log padded with empty strings.
        /// </summary>
        private void FillBuffer()
        {
            buffer.Clear();

            if (overflow)
            {
                for (int i = 1; i <= MaxLines; i++)
                {
                    // Example: logPosition 3 and scroll 0 give positions -6 to 3; negative
                    // positions wrap, so lines come from slots 994 to 999 and then 0 to 3, newest
                    // last.
                    int pos = logPosition + scroll - (MaxLines - i);

                    if (pos < 0)
                    {
                        pos = MaxLogCapacity + pos;
                    }

                    buffer.Add(log[pos]);
                }
                return;
            }

            if (log.Count > MaxLines)
            {
                for (int i = 0; i < MaxLines; i++)
                {
                    // Example: with 25 entries, scroll 0 reads indices 15 to 24, and scroll at its
                    // minimum of -15 reads 0 to 9.
                    buffer.Add(log[log.Count + scroll - (MaxLines - i)]);
                }
                return;
            }

            for (int i = 0; i < MaxLines; i++)
            {
                if (i < log.Count)
                {
                    buffer.Add(log[i]);
                }
                else
                {
                    // Padding keeps the list at MaxLines entries, so Draw places lines at fixed
                    // rows.
                    buffer.Add("");
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            CheckInput();
            // The timer is reduced after input is read, so a scroll step that resets it this frame
            // already has this frame's time taken off.
            timeToScroll = timeToScroll - gameTime.ElapsedGameTime;

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (active)
            {
                // Copies the frame drawn so far into the texture; the array holds one int per
                // viewport pixel to match the texture's size.
                int[] data = new int[GraphicsDevice.Viewport.Bounds.Width * GraphicsDevice.Viewport.Bounds.Height];
                GraphicsDevice.GetBackBufferData(data);
                texture.SetData(data);

                batch.Begin();
                // The captured frame is redrawn unchanged, then the console area at the top is
                // drawn again from the same capture, tinted green and then gray.
                batch.Draw(texture, new Rectangle(0, 0, width, GraphicsDevice.Viewport.Height), Color.White);
                batch.Draw(texture, new Rectangle(0, 0, width, height), new Rectangle(0, 0, width, height), Color.Green);
                batch.Draw(texture, new Rectangle(0, 0, width, height), new Rectangle(0, 0, width, height), Color.Gray);

                // The line field contains a newline, so the separator sits one row above the
                // prompt, two text rows above the bottom of the console area.
                batch.DrawString(font, line + prefix + command, new Vector2(xSpace, height - font.MeasureString(prefix).Y * 2 - 4), Color.White);

                for (int i = 0; i < buffer.Count; i++)
                {
                    // Line i is drawn (count - i) text rows above height - 34, so the newest
                    // entry, which is last, sits lowest, just above the prompt.
                    batch.DrawString(font, buffer[i], new Vector2(xSpace, height - 34 - font.MeasureString(prefix).Y * -i - font.MeasureString(prefix).Y * buffer.Count), Color.Silver);
                }

                batch.End();
            }
            base.Draw(gameTime);
        }

        private void CheckInput()
        {
            prevKey = currKey;
            currKey = Keyboard.GetState();

            GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
            // This is read from the previous pad state before prevPad is replaced, so the toggle
            // can tell whether the combination was already held.
            bool backAndStartWereDown = prevPad.IsButtonDown(Buttons.Back) && prevPad.IsButtonDown(Buttons.Start);
            prevPad = gamePadState;

            // F1 toggles only on the frame it is pressed, and so does Back plus Start.
            if ((currKey.IsKeyDown(Keys.F1) && prevKey.IsKeyUp(Keys.F1)) ||
                (gamePadState.IsButtonDown(Buttons.Back) && gamePadState.IsButtonDown(Buttons.Start) && !backAndStartWereDown))
            {
                active = !active;

                if (!active)
                {
                    // Only when the log is full, one entry is dropped on hide. Once it is used
                    // as a ring (overflow), FillBuffer reads all 1000 slots, so none is dropped.
                    if (log.Capacity == log.Count && !overflow)
                    {
                        log.RemoveAt(0);
                    }
                    FillBuffer();
                    if (hideHandler != null)
                    {
                        hideHandler(this, null);
                    }
                }
                else
                {
                    if (showHandler != null)
                    {
                        showHandler(this, null);
                    }
                }
            }

            // While hidden, no key builds a command and no scrolling happens.
            if (!active)
            {
                return;
            }

            // At most one letter is added per frame; the return also skips digits, Space, Back,
            // Enter and scrolling for that frame.
            for (int i = 0; i < keys.Length; i++)
            {
                if (!currKey.IsKeyDown(keys[i]) || !prevKey.IsKeyUp(keys[i]))
                {
                    continue;
                }

                string newKey = keys[i].ToString();

                //if new key is a shotcut for OemMinus (discovered -metric (metri, m, ...)
                if (keys[i] == Keys.OemMinus)
                {
                    newKey = "-";
                }

                //if new key is a shotcut for OemComman(discovered -metric (metri, m, ...)
                else if (keys[i] == Keys.OemComma)
                {
                    newKey = ",";
                }

                // Without Shift, letters are lower-cased; lookups are case-sensitive, so HELP must
                // be typed with Shift held.
                if (currKey.IsKeyUp(Keys.LeftShift) && currKey.IsKeyUp(Keys.RightShift))
                {
                    newKey = newKey.ToLower();
                }

                command += newKey;
                return;
            }

            for (int i = 0; i < numKeys.Length; i++)
            {
                if (currKey.IsKeyDown(numKeys[i]) && prevKey.IsKeyUp(numKeys[i]))
                {
                    // Digit key names carry a D prefix, e.g. D7, so the second character is the
                    // digit.
                    string newKey = numKeys[i].ToString().Substring(1, 1);
                    command += newKey;

                    return;
                }
            }

            // A space is added only after a non-space character, so typed commands never start
            // with a space or contain two in a row.
            if (currKey.IsKeyDown(Keys.Space) && prevKey.IsKeyUp(Keys.Space) && command != "")
            {
                if (command[command.Length - 1].ToString() != " ")
                {
                    command += " ";
                }
            }

            if (currKey.IsKeyDown(Keys.Back) && prevKey.IsKeyUp(Keys.Back) && command != "" && command != prefix)
            {
                command = command.Remove(command.Length - 1, 1);
            }

            if (currKey.IsKeyDown(Keys.Enter) && prevKey.IsKeyUp(Keys.Enter) && command != "")
            {
                // A blank line and the command echo go into the log before execution, so the
                // command's output appears below it.
                AddToLog("");
                AddToLog(command);
                FillBuffer();
                ExecuteCommand();
                command = "";
            }

            // The key is checked while held rather than on the frame it goes down, so scrolling
            // repeats every scrollInterval; the lower bound keeps FillBuffer's oldest index at
            // zero or above.
            if (currKey.IsKeyDown(Keys.Up) || gamePadState.IsButtonDown(Buttons.DPadUp))
            {
                if (scroll > -(log.Count - MaxLines) && timeToScroll <= TimeSpan.Zero)
                {
                    scroll--;
                    FillBuffer();
                    timeToScroll = TimeSpan.FromSeconds(scrollInterval);
                }
            }

            if (currKey.IsKeyDown(Keys.Down) || gamePadState.IsButtonDown(Buttons.DPadDown))
            {
                // Scrolling down stops at 0, which shows the newest lines.
                if (scroll < 0 && timeToScroll <= TimeSpan.Zero)
                {
                    scroll++;
                    FillBuffer();
                    timeToScroll = TimeSpan.FromSeconds(scrollInterval);
                }
            }

            // Opens the system keyboard only when the guide is not already visible; the entered
            // text arrives later in ProcessOnScreenKeyboarCommand.
            if (gamePadState.IsButtonDown(Buttons.A) && !Guide.IsVisible)
            {
                Guide.BeginShowKeyboardInput(PlayerIndex.One, "Console", "Enter a console command", "",
                                                 ProcessOnScreenKeyboarCommand, new object());
            }
        }

        /// <summary>
        /// Runs a command string from code: the first space-separated word selects the handlers and
        /// the rest become args, e.g. SPAWN 3 4 gives SPAWN and [3, 4]. Unlike typed input, it
        /// neither echoes the command into the log nor resets scroll.
        /// </summary>
        public void ExecuteImplicitCommand(string extCommand)
        {
            string cmd = extCommand;
            string[] cmdAndArgs = cmd.Split(' ');

            cmd = cmdAndArgs[0];

            string[] args = new string[cmdAndArgs.Length - 1];
            Array.Copy(cmdAndArgs, 1, args, 0, cmdAndArgs.Length - 1);

            if (commandsMap.ContainsKey(cmd))
            {
                Action<string, string[], Console> value = commandsMap[cmd];

                // A name registered with a null action maps to null and is skipped.
                if (value != null)
                {
                    value(cmd, args, this);
                }
            }
            else
            {
                AddToLog(logPrefix + "Command does not exist");
                FillBuffer();
            }
        }

        /// <summary>
        /// Resets scroll so the output is visible, then runs the command; it overwrites command
        /// with the bare name, so callers clear the field afterwards.
        /// </summary>
        private void ExecuteCommand()
        {
            scroll = 0;
            string[] cmdAndArgs = command.Split(' ');

            command = cmdAndArgs[0];
            string[] args = new string[cmdAndArgs.Length - 1];
            Array.Copy(cmdAndArgs, 1, args, 0, cmdAndArgs.Length - 1);

            if (commandsMap.ContainsKey(command))
            {
                Action<string, string[], Console> value = commandsMap[command];

                if (value != null)
                {
                    value(command, args, this);
                }
            }
            else
            {
                AddToLog(logPrefix + "Command does not exist");
                FillBuffer();
            }
        }

        /// <summary>
        /// Callback for the on-screen keyboard; a null or empty result runs nothing, and any other
        /// text goes through the same echo-and-execute path as Enter.
        /// </summary>
        private void ProcessOnScreenKeyboarCommand(IAsyncResult result)
        {
            command = Guide.EndShowKeyboardInput(result);
            if (string.IsNullOrEmpty(command))
            {
                return;
            }

            AddToLog("");
            AddToLog(command);
            FillBuffer();
            ExecuteCommand();
            command = "";
        }

        private void AddToLog(string str)
        {
            // The index wraps at the log's capacity, so once full the newest entry replaces the oldest.
            logPosition = (logPosition + 1) % MaxLogCapacity;
            // Once all slots are used, the entry at logPosition is overwritten in place and
            // overflow switches FillBuffer to ring indexing.
            if (log.Count < MaxLogCapacity)
            {
                log.Add(str);
                return;
            }
            else
            {
                log[(logPosition)] = str;
                overflow = true;
                return;
            }
        }
    }
}
