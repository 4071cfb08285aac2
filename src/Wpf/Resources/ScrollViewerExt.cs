/*
 * Extends ScrollViewer so that the vertical scroll bar's up and down buttons scroll in animated
 * steps and keep scrolling while held down. OnApplyTemplate finds the bar, its track border and
 * both buttons by part name in the template. It wires a press to StartAutoScroll, release or
 * leaving to StopAutoScroll, and a click to AnimateStep. A DispatcherTimer moves the offset while
 * a button is held. UpdateButtonStates runs on Loaded and on every ScrollChanged; it enables and
 * recolors the buttons and stops auto-scroll at an edge. The dependency properties supply step,
 * speed, duration and brushes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Plugin.App.Wpf.Resources
{
    /// <summary>
    ///     Прокрутка страницы с кнопками вверх и вниз, а так же
    ///     прокруткой шагами +60px и плавной прокруткой по зажатым кнопкам.
    /// </summary>
    public class ScrollViewerExt : ScrollViewer
    {
        #region Члены

        /// <summary>
        /// Distance in device-independent pixels for one click; AnimateStep clamps the result to
        /// the scrollable range.
        /// </summary>
        public static readonly DependencyProperty ScrollStepProperty =
            DependencyProperty.Register(nameof(ScrollStep), typeof(double), typeof(ScrollViewerExt),
                new PropertyMetadata(60.0));

        /// <summary>
        /// Length of each click animation; the default is 200 ms.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.Register(nameof(AnimationDuration), typeof(TimeSpan), typeof(ScrollViewerExt),
                new PropertyMetadata(TimeSpan.FromMilliseconds(200)));

        /// <summary>
        /// Speed in pixels per second; each timer tick multiplies it by the tick interval in
        /// seconds.
        /// </summary>
        public static readonly DependencyProperty AutoScrollSpeedProperty =
            DependencyProperty.Register(nameof(AutoScrollSpeed), typeof(double), typeof(ScrollViewerExt),
                new PropertyMetadata(200.0));

        public static readonly DependencyProperty ActiveScrollButtonBrushProperty =
            DependencyProperty.Register(nameof(ActiveScrollButtonBrush), typeof(Brush), typeof(ScrollViewerExt),
                new PropertyMetadata(Brushes.White));

        /// <summary>
        /// Foreground for a button that cannot scroll further; UpdateButtonStates swaps it with
        /// ActiveScrollButtonBrush.
        /// </summary>
        public static readonly DependencyProperty InactiveScrollButtonBrushProperty =
            DependencyProperty.Register(nameof(InactiveScrollButtonBrush), typeof(Brush), typeof(ScrollViewerExt),
                new PropertyMetadata(new SolidColorBrush((Color) ColorConverter.ConvertFromString("#363636"))));

        /// <summary>
        /// Shown behind the track only when content cannot scroll either way; otherwise the track
        /// is transparent.
        /// </summary>
        public static readonly DependencyProperty TrackBackgroundBrushProperty =
            DependencyProperty.Register(nameof(TrackBackgroundBrush), typeof(Brush), typeof(ScrollViewerExt),
                new PropertyMetadata(new SolidColorBrush((Color) ColorConverter.ConvertFromString("#4A4A4A"))));

        /// <summary>
        /// Has no visual use: VerticalOffset is read-only, so animations are applied to this
        /// property only to drive a clock whose ticks call ScrollToVerticalOffset.
        /// </summary>
        public static readonly DependencyProperty DummyOffsetProperty =
            DependencyProperty.Register(nameof(DummyOffset), typeof(double), typeof(ScrollViewerExt),
                new PropertyMetadata(.0));

        private readonly SolidColorBrush _transparentColor = new SolidColorBrush(Colors.Transparent);

        /// <summary>
        /// -1 for up and 1 for down, set by StartAutoScroll; it keeps its last value after
        /// stopping.
        /// </summary>
        private double _autoScrollDirection;

        // UI-элементы ScrollBar, кнопки и фон
        private DispatcherTimer _autoScrollTimer;

        private ScrollBar _verticalScrollBar;

        private ButtonBase _upButton;
        private ButtonBase _downButton;
        private Border _trackBackgroundBorder;

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Without this part, nothing is wired and no timer is created, so the buttons keep
            // default ScrollBar behaviour.
            _verticalScrollBar = GetTemplateChild("PART_VerticalScrollBar") as ScrollBar;
            if (_verticalScrollBar == null)
            {
                return;
            }

            // Forces the scroll bar's own template to be built, so the FindName calls below can
            // find the parts.
            _verticalScrollBar.ApplyTemplate();

            // Достаём фон трека
            _trackBackgroundBorder =
                _verticalScrollBar.Template.FindName("PART_ThumbBackground", _verticalScrollBar) as Border;

            // Достаём кнопки ScrollBar
            _upButton = _verticalScrollBar.Template.FindName("PART_ScrollUpButton", _verticalScrollBar) as ButtonBase;
            _downButton =
                _verticalScrollBar.Template.FindName("PART_ScrollDownButton", _verticalScrollBar) as ButtonBase;

            // Настраиваем верхнюю кнопку
            if (_upButton != null)
            {
                // Pressing starts continuous scrolling and releasing or leaving stops it, while a
                // completed click adds one animated step in the same direction.
                _upButton.Click += (_, __) => AnimateStep(-ScrollStep);
                _upButton.PreviewMouseLeftButtonDown += (_, __) => StartAutoScroll(-1);
                _upButton.PreviewMouseLeftButtonUp += (_, __) => StopAutoScroll();
                _upButton.MouseLeave += (_, __) => StopAutoScroll();
                _upButton.Foreground = ActiveScrollButtonBrush;
            }

            // Настраиваем нижнюю кнопку
            if (_downButton != null)
            {
                _downButton.Click += (_, __) => AnimateStep(ScrollStep);
                _downButton.PreviewMouseLeftButtonDown += (_, __) => StartAutoScroll(1);
                _downButton.PreviewMouseLeftButtonUp += (_, __) => StopAutoScroll();
                _downButton.MouseLeave += (_, __) => StopAutoScroll();
                _downButton.Foreground = ActiveScrollButtonBrush;
            }

            // Таймер и подписки на сам ScrollViewer создаются один раз, при первом шаблоне
            if (_autoScrollTimer != null)
            {
                return;
            }

            // Таймер для зажатия кнопок прокрутки
            _autoScrollTimer = new DispatcherTimer {Interval = TimeSpan.FromMilliseconds(9)};
            _autoScrollTimer.Tick += (_, __) =>
            {
                // Example: direction 1, speed 200 and interval 0.009 s give 1.8 px per tick, about
                // 200 px per second if ticks arrive on time.
                var delta = _autoScrollDirection * AutoScrollSpeed * _autoScrollTimer.Interval.TotalSeconds;
                // Clamps the target between 0 and ScrollableHeight so holding a button never
                // scrolls past either end.
                var target = Math.Max(0, Math.Min(ScrollableHeight, VerticalOffset + delta));
                ScrollToVerticalOffset(target);
            };

            // Управление доступностью кнопок
            ScrollChanged += (_, __) => UpdateButtonStates();
            // Loaded sets the initial button states before any scrolling has raised ScrollChanged.
            Loaded += (_, __) => UpdateButtonStates();
        }

        #region Свойства зависимостей

        public Brush ActiveScrollButtonBrush
        {
            get => (Brush) GetValue(ActiveScrollButtonBrushProperty);
            set => SetValue(ActiveScrollButtonBrushProperty, value);
        }

        public Brush InactiveScrollButtonBrush
        {
            get => (Brush) GetValue(InactiveScrollButtonBrushProperty);
            set => SetValue(InactiveScrollButtonBrushProperty, value);
        }

        public Brush TrackBackgroundBrush
        {
            get => (Brush) GetValue(TrackBackgroundBrushProperty);
            set => SetValue(TrackBackgroundBrushProperty, value);
        }


        public double DummyOffset
        {
            get => (double) GetValue(DummyOffsetProperty);
            set => SetValue(DummyOffsetProperty, value);
        }

        public double ScrollStep
        {
            get => (double) GetValue(ScrollStepProperty);
            set => SetValue(ScrollStepProperty, value);
        }

        public TimeSpan AnimationDuration
        {
            get => (TimeSpan) GetValue(AnimationDurationProperty);
            set => SetValue(AnimationDurationProperty, value);
        }

        public double AutoScrollSpeed
        {
            get => (double) GetValue(AutoScrollSpeedProperty);
            set => SetValue(AutoScrollSpeedProperty, value);
        }

        #endregion

        #region Методы

        private void AnimateStep(double delta)
        {
            var from = VerticalOffset;
            // Example: at offset 30 with step -60 the target is 0; at offset 480 with
            // ScrollableHeight 500 and step 60 it is 500.
            var to = Math.Max(0, Math.Min(ScrollableHeight, VerticalOffset + delta));

            var anim = new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = new Duration(AnimationDuration),
                EasingFunction = new QuadraticEase {EasingMode = EasingMode.EaseOut}
            };

            var animClock = anim.CreateClock();

            // Each time the clock's time changes, the eased position is computed by hand and
            // applied, since the offset itself cannot be animated.
            animClock.CurrentTimeInvalidated += (_, __) =>
            {
                if (animClock.CurrentProgress.HasValue)
                {
                    // With QuadraticEase EaseOut, progress 0.5 eases to 0.75, so scrolling from 0
                    // to 60 is at 45 halfway through.
                    var currentValue = from + (to - from) * anim.EasingFunction.Ease(animClock.CurrentProgress.Value);
                    ScrollToVerticalOffset(currentValue);
                }
            };

            // Applying the clock to the dummy property is what starts it ticking and raising
            // CurrentTimeInvalidated.
            ApplyAnimationClock(DummyOffsetProperty, animClock);
        }

        private void StartAutoScroll(double direction)
        {
            _autoScrollDirection = direction;
            // The timer exists by now, because OnApplyTemplate creates it once the template has a
            // scroll bar, and buttons can be pressed only after that.
            _autoScrollTimer.Start();
        }

        private void StopAutoScroll()
        {
            _autoScrollTimer.Stop();
        }

        /// <summary>
        ///     Обновить состояние кнопок
        /// </summary>
        private void UpdateButtonStates()
        {
            // Exact comparisons: at offset 0 the up button is disabled, and at offset equal to
            // ScrollableHeight the down button is disabled.
            var canScrollUp = VerticalOffset > 0;
            var canScrollDown = VerticalOffset < ScrollableHeight;

            _upButton?.SetValue(IsEnabledProperty, canScrollUp);
            _upButton?.SetValue(ForegroundProperty, canScrollUp ? ActiveScrollButtonBrush : InactiveScrollButtonBrush);

            _downButton?.SetValue(IsEnabledProperty, canScrollDown);
            _downButton?.SetValue(ForegroundProperty,
                canScrollDown ? ActiveScrollButtonBrush : InactiveScrollButtonBrush);

            // Отключённая кнопка не получит отпускания мыши, поэтому прокрутка к краю останавливается здесь
            if (_autoScrollDirection < 0 && !canScrollUp || _autoScrollDirection > 0 && !canScrollDown)
            {
                StopAutoScroll();
            }

            // When neither direction is possible, as when content fits and ScrollableHeight is 0,
            // the track shows TrackBackgroundBrush; otherwise it is transparent.
            _trackBackgroundBorder?.SetValue(BackgroundProperty,
                canScrollUp || canScrollDown ? _transparentColor : TrackBackgroundBrush);
        }
    }

    #endregion Методы
}
