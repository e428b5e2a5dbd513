/*
 * Runs a small snake game inside a fixed container. A DrawingArea shows a square board, on-screen
 * arrows and the parent window's arrow keys steer, and a restart button appears after a loss. The
 * direction flags, the _x/_y segment arrays and _inGame hold the shared state. Init resets them
 * and starts a GLib timeout that calls RefreshView, which moves the snake, checks collisions and
 * apples and queues a redraw painted by OnExpose. The best score lives in _best, which Serialize
 * and Deserialize turn to and from JSON, and this instance is handed to ConfigProvider on load and
 * whenever the best is beaten.
 */
using System;
using Cairo;
using Gdk;
using Gtk;
using Pango;
using Color = Gdk.Color;
using Key = Gdk.Key;
using RC = Gtk.RcStyle;
using Style = Gtk.Style;
using ScrollBar = Gtk.VScrollbar;
using ScrolledViewport = Gtk.ScrolledWindow;
using StyleContext = Pango.Context;
using PosType = Gtk.PositionType;
using State = Gtk.StateType;
using Theme = System.Collections.Hashtable;
using Window = Gtk.Window;
using Math = System.Math;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Constant = RalnoRa.Utils.Constant;
using RalnoRa.Entities;
using System.Dynamic;
using Newtonsoft.Json;

#pragma warning disable 612

namespace XRest
{
    public class SnakeWT: Fixed, IConfig
    {
        /// <summary>
        /// Highest score reached, counted as apples eaten. It starts from what Deserialize reads
        /// and is raised in OnExpose after a loss.
        /// </summary>
        int _best;

        EventBox _restartBt;
        Label _score;
        Label _bestScore;
        DrawingArea _gameArea;
        ImageSurface _snakeImg, _appleImg;
        int _size;
        uint _timeStep;
        /// <summary>
        /// _movingStep is both the pixel distance per tick and the cell size. _randImgPosition is
        /// the number of cells per side, and _maxScore is the length of the segment arrays.
        /// </summary>
        int _movingStep, _randImgPosition, _maxScore;
        int[] _x, _y;
        int _snakeLong, // Snake length
            _apple_x, _apple_y; // The apple position

        /// <summary>
        /// Exactly one direction flag is true at a time. Init sets only _right, and every steering
        /// path sets one flag while clearing the two perpendicular ones, with the opposite flag
        /// already false by its guard.
        /// </summary>
        bool
            _left,
            _right,
            _up,
            _down, // Save movement
            _inGame; // In the game?

        public SnakeWT(int width, int height)
        {
            _score = new Label {Xalign = 1};
            _bestScore = new Label {Xalign = 0};
			_gameArea = new DrawingArea { DoubleBuffered = true };
			_snakeImg = new ImageSurface(Constant.PathImageControls + "add_small.png");
			_appleImg = new ImageSurface(Constant.PathImageControls + "calendar.png");
			_movingStep = 12;
			// The board is two thirds of the width, capped by the height, minus 25, then rounded
			// down to whole cells. For 400x300: 266, then 241, giving 20 cells and a 240-pixel
			// board.
			_size = width * 2 / 3;
			_size = _size < height ? _size : height;
			_size -= 25;
			_randImgPosition = _size / _movingStep;
			_size = _randImgPosition * _movingStep;
			// Square of the cells per side minus one: 19 squared is 361 array slots for a 20-cell
			// board.
			_maxScore = (int)Math.Pow(_randImgPosition - 1, 2);
            _gameArea.SetSizeRequest(_size + 4, _size + 4);
            _gameArea.ExposeEvent += OnExpose;

			_score.ModifyFont(Pango.FontDescription.FromString("Calibre " + ViewUtils.scaleHeight(13).ToString() ));
			_bestScore.ModifyFont(Pango.FontDescription.FromString("Calibre " + ViewUtils.scaleHeight(13).ToString()));

            HBox titleBox = new HBox (false, 0);
            titleBox.PackStart(_bestScore);
            titleBox.PackStart(_score);

            VBox vbox = new VBox(false, 2);
            vbox.PackStart(titleBox);
            var gamePanel = new Frame { Child = _gameArea};
            vbox.PackStart(gamePanel, false, false, 0);

            // Arrow buttons are a quarter of the board with icons at four fifths of that. A 240
            // board gives 60-pixel buttons with 48-pixel icons.
            var arrowSize = (_size)/4;
            var arrowInnerSize = arrowSize * 4/5;

            var upArrow = new EventBox
            {
                Child = new Gtk.Image(new Pixbuf(Constant.PathImageControls + "arrow_up.png", arrowInnerSize, arrowInnerSize)),
                WidthRequest = arrowSize,
                HeightRequest = arrowSize,
            };
            upArrow.ModifyBg(StateType.Normal, new Color(50,200,255));
            // Ignored outside a game and while moving down, so the snake can never reverse
            // straight into itself. The left, right and down buttons follow the same rule for
            // their own opposite.
            upArrow.ButtonPressEvent += delegate 
            {
                if (_inGame && (!_down))
                {
                    _up = true;
                    _right = false;
                    _left = false;
                }
            };

            var leftArrow = new EventBox
            {
                Child = new Gtk.Image(new Pixbuf(Constant.PathImageControls + "arrow_left.png", arrowInnerSize, arrowInnerSize)),
                WidthRequest = arrowSize,
                HeightRequest = arrowSize,
            };
            leftArrow.ModifyBg(StateType.Normal, new Color(50, 200, 255));
            leftArrow.ButtonPressEvent += delegate
            {
                if (_inGame && (!_right))
                {
                    _left = true;
                    _up = false;
                    _down = false;
                }
            };

            var rightArrow = new EventBox
            {
                Child = new Gtk.Image(new Pixbuf(Constant.PathImageControls + "arrow_right.png", arrowInnerSize, arrowInnerSize)),
                WidthRequest = arrowSize,
                HeightRequest = arrowSize,
            };
            rightArrow.ModifyBg(StateType.Normal, new Color(50, 200, 255));
            rightArrow.ButtonPressEvent += delegate
            {
                if (_inGame && (!_left))
                {
                    _right = true;
                    _up = false;
                    _down = false;
                }
            };

            var downArrow = new EventBox
            {
                Child = new Gtk.Image(new Pixbuf(Constant.PathImageControls + "arrow_down.png", arrowInnerSize, arrowInnerSize)),
                WidthRequest = arrowSize,
                HeightRequest = arrowSize,
            };
            downArrow.ModifyBg(StateType.Normal, new Color(50, 200, 255));
            downArrow.ButtonPressEvent += delegate
            {
                if (_inGame && (!_up))
                {
                    _down = true;
                    _right = false;
                    _left = false;
                }
            };


            HBox upBox = new HBox(false, 0);
            // Only the side items expand, so the up arrow keeps its requested size and sits in the
            // middle of the row.
            upBox.PackStart(new Dummie(), true, true, 0);
            upBox.PackStart(upArrow, false, false, 0);
            upBox.PackStart(new Dummie(), true, true, 0);

            HBox middleBox = new HBox(false, 3);
            middleBox.PackStart(leftArrow, false, false, 0);
            middleBox.PackStart(rightArrow, false, false, 0);

            HBox downBox = new HBox(false, 0);
            downBox.PackStart(new Dummie(), true, true, 0);
            downBox.PackStart(downArrow, false, false, 0);
            downBox.PackStart(new Dummie(), true, true, 0);

            VBox arrowBox = new VBox(false, 3);
            arrowBox.PackStart(new Dummie(), true, true, 0);
            arrowBox.PackStart(upBox, false, false, 0);
            arrowBox.PackStart(middleBox, false, false, 0);
            arrowBox.PackStart(downBox, false, false, 0);
            arrowBox.PackStart(new Dummie(), true, true, 0);

            _restartBt = new EventBox {
                Child = new Gtk.Image(new Pixbuf(Constant.PathImageControls + "revert.png", arrowInnerSize, arrowInnerSize)),
                WidthRequest = arrowSize,
                HeightRequest = arrowSize,
            };
            _restartBt.ModifyBg(StateType.Normal, new Color(50, 200, 255));
            // Restarts the game. The button is only visible after a loss, because OnExpose shows
            // it then and hides it while playing.
            _restartBt.ButtonPressEvent += delegate
            {
                Init();
            };

            var bodyBox = new HBox(false, 5);
            bodyBox.PackStart(vbox, false, false, 0);
            bodyBox.PackStart(arrowBox, false, false, 0);

            this.Add(bodyBox);
            // The restart button sits on the Fixed over the board, horizontally centred and three
            // quarters down. With a 240 board it lands at x 98, y 180.
            this.Put(_restartBt, (_size + 4) / 2 - arrowInnerSize/2, _size * 3 / 4);
            this.SetSizeRequest(width, height);

            // Finishing touches need real allocations and a parent window, so they wait for the
            // first expose.
            this.ExposeEvent += Snake_ExposeEvent;

            // The stored best score is loaded into _best before the label is set from it. A zero
            // best leaves the label empty.
            new RalnoRa.Data.ConfigProvider().Get(this);
            if (_best > 0)
            {
                _bestScore.Text = "Best: " + _best.ToString() ;
            }

            Init();
            ShowAll();
            // ShowAll above would show the restart button as well, so it is hidden again for the
            // first game.
            _restartBt.Visible = false;
        }

        void Snake_ExposeEvent(object o, ExposeEventArgs args)
		{
			// Unhooking makes this run once, so the key handler is attached to the parent window
			// only a single time.
			ExposeEvent -= Snake_ExposeEvent;

            // Copies this widget's foreground to the score labels. This way the colour the host
            // sets on the widget reaches them.
            var color = Style.Foreground(StateType.Normal);
            _score.ModifyFg(StateType.Normal, color);
            _bestScore.ModifyFg(StateType.Normal, color);

            // Children[0] is bodyBox, added before the restart button. It is moved a quarter of
            // the way into the free space on each axis.
            Move(this.Children[0], 
                (this.Allocation.Width - this.Children[0].Allocation.Width) / 4, 
                (this.Allocation.Height - this.Children[0].Allocation.Height) / 4);
			// Keyboard steering comes from key releases on the parent window, not on this widget.
			this.GetParentWindow().KeyReleaseEvent += this.KeyReleased;
        }

        private void Init()
        {
            // Initilization values
            _snakeLong = 3; // Snake init long 
            _timeStep = 150; // Speed of game
            _score.Text = "Score: 0";

            // Initial direction
            _right = true;
            _left = false;
            _up = false;
            _down = false;
            

            // Arrays are recreated on every restart, which clears all earlier segment positions.
            _x = new int[_maxScore]; 
            _y = new int[_maxScore]; 

            // Start located values of snake
            for (int i = 0; i < _snakeLong; i++)
            {
                // The head is at index 0. With length 3 and step 12 the segments start at x 36, 26
                // and 16, all at y 36, so the head begins on the 12-pixel grid.
                _x[i] = _snakeLong * _movingStep - i * 10;
                _y[i] = _snakeLong * _movingStep;
            }

            // Apple location
            LocateApple(); 

            _inGame = true;

            // Start timer
            GLib.Timeout.Add(_timeStep, RefreshView); 
        }
        
        private void OnExpose(object sender, ExposeEventArgs e)
        {
            // A new Cairo context is made on each expose and disposed at the end. The board is
            // first cleared to black.
            Cairo.Context cr = Gdk.CairoHelper.Create(_gameArea.GdkWindow);
            cr.SetSourceRGB(0,0,0);
            cr.Paint();
            // Paint apple
            cr.SetSourceSurface(_appleImg, _apple_x, _apple_y);
            cr.Paint();
            // Paint snake
            for (int i = 0; i < _snakeLong; i++)
            {
                 cr.SetSourceSurface(_snakeImg, _x[i], _y[i]);
                 cr.Paint();
            }

            if (!_inGame)
            {
                // Score is the number of segments beyond the initial three.
                int score = (_snakeLong - 3);
                if (score > _best)
                {
                    _best = score;
                    _bestScore.Text = "Best: " + _best.ToString();
                    // Saving happens only when the score beats the best. After that _best equals
                    // the score, so later exposes of the same lost game do not save again.
                    new RalnoRa.Data.ConfigProvider().Save(this);

                }
                
                if (!_restartBt.Visible)
                {
                    _restartBt.Visible = true;
                }

                // Message of end game
                string msg = "Game Over";
                // Color for the message
                cr.SetSourceRGB(255, 0, 0);
                // Font properties
                cr.SelectFontFace("Purisa", FontSlant.Normal, FontWeight.Bold);
                // Font Sice
                cr.SetFontSize(28);
                // Text extensions
                var extents = cr.TextExtents(msg);
                // Center of the text
                int msg_x = (_gameArea.Allocation.Width - (int)extents.Width) / 2;
                // The text is centred horizontally by its measured width. The vertical position is
                // the baseline at half the board height.
                int msg_y = _gameArea.Allocation.Height / 2;
                // Move to position
                cr.MoveTo(msg_x, msg_y);
                // Show the text
                cr.ShowText(msg);
            }
            else if (_restartBt.Visible)
            {
                _restartBt.Visible = false;
            }

            // Both the context and its target surface are disposed so each expose releases its
            // Cairo resources.
            cr.Target.Dispose();
            cr.Dispose();
        }
        
        bool RefreshView()
        {
            // if game is playing do all the things 
            if (_inGame) 
            {
                // Refresh the values of snake
                for (int i = _snakeLong; i > 0; i--)
                {
                    _x[i] = _x[i - 1];
                    _y[i] = _y[i - 1];
                }
                // Check if movement are true and the steps of movement
                if (_left)
                {
                    // Only the head moves, by a whole step, so it stays on multiples of 12 like
                    // the apple cells.
                    _x[0] -= _movingStep;
                }
                else if (_right)
                {
                    _x[0] += _movingStep;
                }
                else if (_up)
                {
                    _y[0] -= _movingStep;
                }
                else if (_down)
                {
                    _y[0] += _movingStep;
                }

                // Snake bites itself
                for (int i = _snakeLong; i > 0; i--)
                {
                    // The first four segments behind the head are not checked for a bite.
                    if ((i > 4) && (_x[0] == _x[i]) && (_y[0] == _y[i]))
                    {
                        _inGame = false;
                        break;
                    }
                }
                // Snake touch bounds
                if (_y[0] >= _size || _y[0] < 0 || _x[0] >= _size || _x[0] < 0)
                {
                    _inGame = false;
                }
                // If snake was able to eat apple it gets bigger, the apple
                // gets a new position and the timer restarts with the new speed
                if (_x[0] == _apple_x && _y[0] == _apple_y)
                {                      
                    _snakeLong++;
                    _score.Text = "Score: " + (_snakeLong - 3).ToString();
                    LocateApple();
                    _gameArea.QueueDraw();
                    // Call down of game
                    GLib.Timeout.Add(_timeStep, RefreshView);
                    return false;
                }               
                // Call for make invalidate all the window
                _gameArea.QueueDraw();
            }
            // Keep the timer running only while the game goes on
            return _inGame;
        }

        /// <summary>
        /// Picks a random cell for the apple. Coordinates run from 0 to the board size minus one
        /// step, for example 0 to 228 on a 240 board.
        /// </summary>
        private void LocateApple()
        {
            // Instance of Random class
            var rnd = new Random(); 
            // Random cell index
            var r = rnd.Next(_randImgPosition); 
            // Select the position in scena
            _apple_x = r * _movingStep; 
            r = rnd.Next(_randImgPosition);
            _apple_y = r * _movingStep;
            // Speed up snake 
            _timeStep -= 5;
        }
        
        /// <summary>
        /// Follows the same no-reverse rule as the on-screen arrows, but is not gated on _inGame.
        /// </summary>
        public void KeyReleased(object sender, KeyReleaseEventArgs args)
        {
            Key key = args.Event.Key;
            if (key == Key.Left && (!_right))
            {
                _left = true;
                _up = false;
                _down = false;
                return;
            }
            if (key == Key.Right && (!_left))
            {
                _right = true;
                _up = false;
                _down = false;
                return;
            }
            if (key == Key.Up && (!_down))
            {
                _up = true;
                _right = false;
                _left = false;
                return;
            }
            if (key == Key.Down && (!_up))
            {
                _down = true;
                _right = false;
                _left = false;
                return;
            }
            // Space restarts only after a loss, so it cannot start a second timer during a game.
            if (key == Key.space && (!_inGame))
            {
                this.Init();
            }
        }


        /// <summary>
        /// Id and SecondaryId are the fixed identifiers this IConfig instance reports.
        /// </summary>
        public string Id => "EasterEgg";

        public string SecondaryId => "Snake";

        public string Serialize()
        {
            return JsonConvert.SerializeObject(_best);
        }

        /// <summary>
        /// Any JSON error is swallowed, leaving _best unchanged, and the method still returns true.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                _best = JsonConvert.DeserializeObject<int>(objectString);
            }
            catch
            {
                
            }
            return true;
        }
	}
}
