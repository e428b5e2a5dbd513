/*
 * Shows one round marker per sensitivity level, from 0 to SensitiveData.MaxSensitiveLevel, and
 * keeps the selection as a bit mask in Level, where bit n stands for marker n. Each marker's
 * background is bound to Level through CircleBackgroundConverter, with the marker's own index as
 * the parameter, so a marker turns light blue while its bit is set. Each marker's opacity follows
 * IsEnabled through CircleIsEnableConverter. Clicking a marker flips its bit and writes the new
 * mask back through SetLevel, which also raises PropertyChanged. The unnumbered zero marker is
 * visible only while ShowZero is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.ComponentModel;

using RalnoRa.Entities;


namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Логика взаимодействия для SensitiveDataLevel.xaml
    /// </summary>
    public partial class SensitiveDataLevel : ContentControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Идентификатор зависимого свойства "уровень"
        /// </summary>
        public static readonly DependencyProperty LevelProperty
            = DependencyProperty.RegisterAttached("Level", typeof(int), typeof(SensitiveDataLevel), new PropertyMetadata(1));

        /// <summary>
        /// Получить уровень на циферблате
        /// </summary>
        /// <param name="element">циферблат не указывается (используется this)</param>
        /// <returns>уровень</returns>
        public static int GetLevel(DependencyObject element)
            => (int)element.GetValue(LevelProperty);

        /// <summary>
        /// Установить уровень на циферблате
        /// </summary>
        /// <param name="element">циферблат не указывается (используется this)</param>
        /// <param name="value">уровень</param>
        public static void SetLevel(DependencyObject element, int value)
        {
            // The value is stored before PropertyChanged is raised, so handlers that read Level
            // see the new mask.
            element.SetValue(LevelProperty, value);
            RaisePropertyChanged(element, "Level");
        }

        /// <summary>
        /// Идентификатор зависимого свойства "нулевой уровень"
        /// </summary>
        public static readonly DependencyProperty ShowZeroProperty
            = DependencyProperty.RegisterAttached("ShowZero", typeof(bool), typeof(SensitiveDataLevel), new PropertyMetadata(false));

        /// <summary>
        /// Установить нулевой уровень
        /// </summary>
        /// <param name="element">циферблат не указывается (используется this)</param>
        /// <param name="value">нулевой уровень</param>
        public static void SetShowZero(DependencyObject element, bool value)
        {
            element.SetValue(ShowZeroProperty, value);
            RaisePropertyChanged(element, "ShowZero");
        }

        /// <summary>
        /// Показать нулевой циферблат
        /// </summary>
        public bool ShowZero
        {
            // Write-only; it goes through SetShowZero so that PropertyChanged fires for
            // "ShowZero".
            set => SetShowZero(this, value);
        }

        /// <summary>
        /// Посылает изменение присоединённого свойства (приходит в XAML)
        /// </summary>
        /// <param name="d">присоединённый элемент управления</param>
        /// <param name="property">изменяемое свойство</param>
        static void RaisePropertyChanged(DependencyObject d, string property)
        {
            // Forwards to the instance event only for a non-empty name on a SensitiveDataLevel;
            // any other DependencyObject gets the value with no event.
            if (!String.IsNullOrEmpty(property))
            {
                if (d != null)
                {
                    if (d is SensitiveDataLevel)
                        ((SensitiveDataLevel)d).RaisePropertyChanged(property);
                }
            }
        }

        /// <summary>
        /// Уровень на циферблате
        /// Для установки нового значения надо НЕ использовать Binding
        /// </summary>
        public int Level
        {
            // Level is a mask, not a single number: 6 (binary 110) selects markers 1 and 2. The
            // default metadata value 1 selects only marker 0.
            get => GetLevel(this);
            set => SetLevel(this, value);
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public SensitiveDataLevel()
        {
            InitializeComponent();

            // The bound is inclusive, so MaxSensitiveLevel + 1 markers are built. Tag keeps the
            // index for CircleClick.
            for (int lvl = 0; lvl <= SensitiveData.MaxSensitiveLevel; lvl++)
            {
                // A corner radius of at least half the 18-pixel size makes the border a circle.
                Border circle = new Border
                {
                    Tag = lvl,
                    CornerRadius = new CornerRadius(18),
                    Width = 18,
                    Height = 18,
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(1),
                    Margin = new Thickness(5, 0, 5, 0)
                };
                // A disabled control dims every marker to 0.3 opacity.
                circle.SetBinding(Border.OpacityProperty, new Binding("IsEnabled") 
                                                            { 
                                                                Source = this , 
                                                                Converter = new CircleIsEnableConverter(), 
                                                                Mode = BindingMode.OneWay 
                                                            });
                // lvl is passed as a boxed int, which satisfies the converter's parameter type
                // check.
                circle.SetBinding(Border.BackgroundProperty, new Binding("Level")
                                                                {
                                                                    Source = this, 
                                                                    Converter = new CircleBackgroundConverter(), 
                                                                    ConverterParameter = lvl,
                                                                    Mode = BindingMode.OneWay 
                                                                });
                // Marker 0 gets no number and takes its visibility from ShowZero, collapsing while
                // it is false; every other marker shows its index as text.
                if (lvl == 0)
                    circle.SetBinding(Border.VisibilityProperty, new Binding("ShowZero") 
                                                                    { 
                                                                        Source = this, 
                                                                        Converter = new BooleanToVisibilityConverter(),
                                                                        Mode = BindingMode.OneWay 
                                                                    });
                else
                    circle.Child = new TextBlock
                    {
                        Text = lvl.ToString(),
                        FontSize = 10,
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center
                    };
                // All markers share one handler and are told apart by Tag.
                circle.MouseDown += CircleClick;
                // Markers are added to the XAML panel in index order, 0 to MaxSensitiveLevel.
                SensitiveLevels.Children.Add(circle);
            }
        }

        /// <summary>
        /// Toggles the clicked marker's bit in Level. Senders that are not a Border with an int Tag
        /// are ignored.
        /// </summary>
        private void CircleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender != null)
            {
                if (sender is Border)
                {
                    Border circle = (Border)sender;
                    if (circle.Tag != null)
                    {
                        if (circle.Tag is int)
                        {
                            // Bit for the marker is 2^index, so Tag 3 gives 8. Subtracting the bit
                            // when it is set and adding it when it is clear acts as a toggle.
                            // Clicking marker 2 with Level 5 (bits 0 and 2) gives 1; clicking
                            // marker 1 instead gives 7.
                            int lvl = (int)Math.Pow(2, System.Convert.ToDouble((int)circle.Tag));
                            int currLvl = GetLevel(this);
                            if ((lvl & currLvl) == lvl)
                                currLvl -= lvl;
                            else
                                currLvl += lvl;
                            // Goes through SetLevel so that PropertyChanged fires and the
                            // background bindings repaint.
                            SetLevel(this, currLvl);
                        }
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// конвертер цвета (отношение уровня к циферблату)
    /// value - текущий уровень
    /// parameter - номер циферблата
    /// </summary>
    public class CircleBackgroundConverter : IValueConverter
    {
        /// <summary>
        /// конвертер возвращ кисти
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value is the Level mask and parameter is the marker index. Anything that is not an
            // int falls through to the unselected brush.
            if (value != null)
            {
                if (value is int)
                {
                    if (parameter != null)
                    {
                        if (parameter is int)
                        {
                            // Index 2 gives bit 4; with Level 6 (binary 110) the bit is set, so
                            // the marker becomes LightBlue.
                            int lvl = (int)Math.Pow(2, System.Convert.ToDouble(parameter));
                            if (((int)value & lvl) == lvl)
                                return Brushes.LightBlue;
                            else
                                return Brushes.LemonChiffon;                          
                        }
                    }
                }
            }
            return Brushes.LemonChiffon;
        }

        /// <summary>
        /// The bindings are one-way, so nothing converts back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => null;
    }

    /// <summary>
    /// конвертер отношения пустого циферблата
    /// если value false, то 30% непрозрачности
    /// </summary>
    public class CircleIsEnableConverter : IValueConverter
    {
        /// <summary>
        /// Only a bool false dims a marker to 0.3; true, null or any other value gives full
        /// opacity.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (value is bool)
                {
                    if (!(bool)value)
                        return 0.3;
                }
            }
            return 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => null;
    }
}
