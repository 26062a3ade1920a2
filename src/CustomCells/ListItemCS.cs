/*
 * Builds one Xamarin.Forms list cell for a module view model. It adds a header row with an icon,
 * name, status, id, update date and time, and a chart button, then adds controls picked by the
 * module's type string: labels for extra "Sensor." parameters, a switch, one or three sliders, or
 * a large image. Every control binds to the cell's BindingContext through a converter, with the
 * parameter name passed as the converter parameter. Slider changes pass through a 150 ms Rx
 * throttle and are snapped to Settings.SliderStep before WsHelper.ControlLevel sends them.
 * Switches send "1" or "0" the same way. Settings read during construction fix the layout, while
 * the slider step is read again on every change.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using System.Threading;
using EasyIoTCloud.Pages;
using EasyIoTCloud.ViewModel;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace EasyIoTCloud.CustomCells {
    /// <summary>
    /// A ViewCell whose whole layout is built once in the constructor from the settings and the
    /// parameter list of the module it is given.
    /// </summary>
    public class ListItemCS : ViewCell {
        private StackLayout cellWrapper;
        /// <summary>
        /// Kept so the slider and switch handlers can find parameters by name each time they run,
        /// instead of caching ids.
        /// </summary>
        private ModuleViewModel _moduleView;
        /// <summary>
        /// Created for the analog output, dimmer and RGB dimmer types. The handlers below both read
        /// this slider and write back to it.
        /// </summary>
        private Slider _sliderAo1;
        /// <summary>
        /// Only the RGB dimmer type creates this slider and the next one, and only that type
        /// subscribes their handlers.
        /// </summary>
        private Slider _sliderAo2;
        private Slider _sliderAo3;

        public ListItemCS(ModuleViewModel moduleView) {
            // Must be set before any control is built, because the handlers subscribed below read
            // it.
            _moduleView = moduleView;

            //StackLayout to add elements for each cell.
            cellWrapper = new StackLayout {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["cellLayout"]
            };

            // Header row: icon, left text column, right text column, then the chart button, in the
            // order they are added below.
            var cell = new StackLayout { Orientation = StackOrientation.Horizontal};
            var img = new CachedImage {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 48,
                HeightRequest = 48,
                CacheDuration = TimeSpan.FromDays(30),
                DownsampleToViewSize = false,
                RetryCount = 0,
                RetryDelay = 250,
                BitmapOptimizations = false,
            };
            // These values replace the retry settings in the initializer, so the icon load is
            // retried three times, 200 ms apart.
            img.RetryCount = 3;
            img.RetryDelay = 200;
            // Binds to the context's Self property and leaves it to ImageValueConverter to produce
            // the icon source.
            img.SetBinding(CachedImage.SourceProperty, new Binding("Self", BindingMode.Default, new ImageValueConverter()));

            StackLayout vlstack = new StackLayout() { Orientation = StackOrientation.Vertical};

            Label lblName = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["labelCelStatusStyle"],
            };

            Label lblStatus = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["labelCelStatusStyle"],
            };
            lblName.SetBinding(Label.TextProperty, "Name", BindingMode.Default);
            // The status text also comes from the whole Self object through a converter, not from
            // a single property.
            lblStatus.SetBinding(Label.TextProperty, new Binding("Self", BindingMode.Default, new StatusValueConverter()));


            vlstack.Children.Add(lblName);
            vlstack.Children.Add(lblStatus);

            // EndAndExpand pushes the id, date and time column to the far end of the row, next to
            // the chart button.
            StackLayout vrstack = new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.EndAndExpand };

            Label lblId = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["labelCelIdStyle"],
                Margin = new Thickness(0, 0, 0, 0)
            };
            // The -5 top margin on the date and time labels pulls them up against the line above,
            // so the column stays compact.
            Label lblDate = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["labelCelIdStyle"],
                Margin = new Thickness(0, -5, 0, 0)
            };
            Label lblTime = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["labelCelIdStyle"],
                Margin = new Thickness(0, -5, 0, 0)
            };

            lblDate.SetBinding(Label.TextProperty, "UpdateDate", BindingMode.Default);
            lblTime.SetBinding(Label.TextProperty, "UpdateTime", BindingMode.Default);

            vrstack.Children.Add(lblId);
            vrstack.Children.Add(lblDate);
            vrstack.Children.Add(lblTime);

            lblId.SetBinding(Label.TextProperty, "IdTxt", BindingMode.Default);

            cell.Children.Add(img);
            cell.Children.Add(vlstack);
            cell.Children.Add(vrstack);

            var btnChart = new Button() {
                Text = ">",
                Style = (Style)Xamarin.Forms.Application.Current.Resources["buttonChartStyle"]
            };
            // Every cell opens a chart page through this handler.
            btnChart.Clicked += ChartBtn_Clicked;
            cell.Children.Add(btnChart);

            //Add cell to wrapper (this)
            cellWrapper.Children.Add(cell);

            // Only the first Settings.ShowAdditionalParameters parameter counts. A value of
            // exactly "1" turns on the extra labels, and any other value stops the search with the
            // flag left off. If the parameter is missing, the flag also stays off.
            bool bShowAdditionalInfo = false;
            foreach (ParameterViewModel pView in moduleView.Parameters) {
                if (pView.Name.Equals("Settings.ShowAdditionalParameters")) {
                    if (pView.Value.Equals("1")) {
                        bShowAdditionalInfo = true;
                        break;
                    } else
                        break;
                }
            }

            // The type is matched with exact, case-sensitive string equality. A type that matches
            // none of the branches falls through to the final else.
            if (moduleView.ModuleType.Equals("MT_DIGITAL_INPUT")) {
                if (bShowAdditionalInfo == true) {
                    foreach (ParameterViewModel pView in moduleView.Parameters) {
                        // IndexOf == 0 means the name starts with "Sensor.". Each such parameter's
                        // timestamp goes to UpdateDateTime, whether or not it gets a label.
                        if (pView.Name.IndexOf("Sensor.") == 0) {
                            moduleView.UpdateDateTime(pView.Timestamp);
                            // Parameter1 gets no extra label here. Every other "Sensor." parameter
                            // gets its own label.
                            if (!pView.Name.Equals("Sensor.Parameter1")) {
                                Label lblAdditional = new Label {
                                    Style = (Style)Xamarin.Forms.Application.Current.Resources["labelCelAdditionalStyle"],
                                };
                                // PropertyValueConverter gets the parameter name as its converter
                                // parameter, so each label shows only that one parameter from the
                                // shared Self object.
                                lblAdditional.SetBinding(Label.TextProperty, new Binding("Self", BindingMode.Default, new PropertyValueConverter(), pView.Name));
                                cellWrapper.Children.Add(lblAdditional);
                                moduleView.UpdateDateTime(pView.Timestamp);
                            }
                        }
                    }
                }
            } else
            if (moduleView.ModuleType.Equals("MT_DIGITAL_OUTPUT")) {
                if (bShowAdditionalInfo == true) {
                    foreach (ParameterViewModel pView in moduleView.Parameters) {
                        if (pView.Name.IndexOf("Sensor.") == 0) {
                            moduleView.UpdateDateTime(pView.Timestamp);
                            // For a digital output, Parameter1 is shown by the switch added below
                            // instead of by a label.
                            if (!pView.Name.Equals("Sensor.Parameter1")) {
                                Label lblAdditional = new Label {
                                    Style = (Style)Xamarin.Forms.Application.Current.Resources["labelCelAdditionalStyle"],
                                };
                                lblAdditional.SetBinding(Label.TextProperty, new Binding("Self", BindingMode.Default, new PropertyValueConverter(), pView.Name));
                                cellWrapper.Children.Add(lblAdditional);
                                moduleView.UpdateDateTime(pView.Timestamp);
                            }
                        }
                    }
                }
                // The switch is added whether or not the extra labels are on. Its state comes from
                // Sensor.Parameter1 through BooleanPropertyValueConverter.
                Switch switchDo = new Switch() { HorizontalOptions = LayoutOptions.EndAndExpand };
                cellWrapper.Children.Add(switchDo);
                switchDo.SetBinding(Switch.IsToggledProperty, new Binding("Self", BindingMode.Default, new BooleanPropertyValueConverter(), "Sensor.Parameter1"));
                // Subscribed after the binding is set. Later binding updates can still raise
                // Toggled, so the handler checks DisableEvents before it sends anything.
                switchDo.Toggled += SwitchDo_Toggled;
            } else
            if (moduleView.ModuleType.Equals("MT_ANALOG_INPUT")) {
                if (bShowAdditionalInfo == true) {
                    foreach (ParameterViewModel pView in moduleView.Parameters) {
                        if (pView.Name.IndexOf("Sensor.") == 0) {
                            moduleView.UpdateDateTime(pView.Timestamp);
                            if (!pView.Name.Equals("Sensor.Parameter1")) {
                                Label lblAdditional = new Label {
                                    Style = (Style)Xamarin.Forms.Application.Current.Resources["labelCelAdditionalStyle"],
                                };
                                lblAdditional.SetBinding(Label.TextProperty, new Binding("Self", BindingMode.Default, new PropertyValueConverter(), pView.Name));
                                cellWrapper.Children.Add(lblAdditional);
                                moduleView.UpdateDateTime(pView.Timestamp);
                            }
                        }
                    }
                }
            } else
            if (moduleView.ModuleType.Equals("MT_ANALOG_OUTPUT")) {
                if (bShowAdditionalInfo == true) {
                    foreach (ParameterViewModel pView in moduleView.Parameters) {
                        if (pView.Name.IndexOf("Sensor.") == 0) {
                            moduleView.UpdateDateTime(pView.Timestamp);
                            if (!pView.Name.Equals("Sensor.Parameter1")) {
                                Label lblAdditional = new Label {
                                    Style = (Style)Xamarin.Forms.Application.Current.Resources["labelCelAdditionalStyle"],
                                };
                                lblAdditional.SetBinding(Label.TextProperty, new Binding("Self", BindingMode.Default, new PropertyValueConverter(), pView.Name));
                                cellWrapper.Children.Add(lblAdditional);
                                moduleView.UpdateDateTime(pView.Timestamp);
                            }
                        }
                    }
                }
                // The analog output range is fixed at 0 to 100. Only the step is read from the
                // settings here.
                double dMin = 0;
                double dMax = 100;
                double dStep = 1;
                foreach (ParameterViewModel pView in moduleView.Parameters) {
                    if (pView.Name.Equals("Settings.SliderStep")) {
                        // If parsing fails, TryParse writes 0 to dStep. The check below then turns
                        // a missing, unparsable or zero step into 1.
                        double.TryParse(pView.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dStep);
                        break;
                    }
                }
                if (dStep == 0)
                    dStep = 1;

                // Minimum and Maximum are set in the initializer, so the slider starts at the
                // default value until the binding supplies Sensor.Parameter1.
                _sliderAo1 = new Slider() {
                    Minimum = dMin,
                    Maximum = dMax
                };
                cellWrapper.Children.Add(_sliderAo1);
                _sliderAo1.SetBinding(Slider.ValueProperty, new Binding("Self", BindingMode.Default, new DoublePropertyValueConverter(), "Sensor.Parameter1"));
                // Turns the ValueChanged event, looked up by name, into an observable of plain new
                // values.
                var valueChanges1 = Observable.FromEventPattern<ValueChangedEventArgs>(_sliderAo1, "ValueChanged");
                // Throttle lets a value through only after 150 ms with no newer change. During a
                // drag, only the value where the finger rests is handled.
                var throttledValues1 = valueChanges1
                    .Select(eventPattern => eventPattern.EventArgs.NewValue)
                    .Throttle(TimeSpan.FromMilliseconds(150));
                // Throttle delivers on a scheduler thread, so ObserveOn brings the handler back to
                // the context captured here before it touches the slider. The constructor is
                // therefore expected to run on the UI thread.
                throttledValues1.ObserveOn(SynchronizationContext.Current)
                    .Subscribe(SliderAo1_ValueChanged);

            } else
            if (moduleView.ModuleType.Equals("MT_DIMMER")) {
                if (bShowAdditionalInfo == true) {
                    foreach (ParameterViewModel pView in moduleView.Parameters) {
                        if (pView.Name.IndexOf("Sensor.") == 0) {
                            moduleView.UpdateDateTime(pView.Timestamp);
                            // The dimmer shows Parameter1 (level) and Parameter2 (on/off) with its
                            // own controls, so both are left out of the extra labels.
                            if (!pView.Name.Equals("Sensor.Parameter1") &&
                                !pView.Name.Equals("Sensor.Parameter2")) {
                                Label lblAdditional = new Label {
                                    Style = (Style)Xamarin.Forms.Application.Current.Resources["labelCelAdditionalStyle"],
                                };
                                lblAdditional.SetBinding(Label.TextProperty, new Binding("Self", BindingMode.Default, new PropertyValueConverter(), pView.Name));
                                cellWrapper.Children.Add(lblAdditional);
                                moduleView.UpdateDateTime(pView.Timestamp);
                            }
                        }
                    }
                }

                double dMin = 0;
                double dMax = 100;
                double dStep = 1;
                // Unlike the analog output branch, this loop uses continue, so step, minimum and
                // maximum can all be picked up in any order. If a setting appears twice, the later
                // one wins.
                foreach (ParameterViewModel pView in moduleView.Parameters) {
                    if (pView.Name.Equals("Settings.SliderStep")) {
                        double.TryParse(pView.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dStep);
                        continue;
                    }
                    
                    if (pView.Name.Equals("Settings.SliderMinValue")) {
                        // A failed parse writes 0 here, just as for the step, so an unreadable
                        // minimum or maximum becomes 0.
                        double.TryParse(pView.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dMin);
                        continue;
                    }

                    if (pView.Name.Equals("Settings.SliderMaxValue")) {
                        double.TryParse(pView.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dMax);
                        continue;
                    }
                }
                if (dStep == 0)
                    dStep = 1;

                // Built with the configured range and started at the minimum until the binding
                // supplies Sensor.Parameter1.
                _sliderAo1 = new Slider(dMin, dMax, dMin);
                cellWrapper.Children.Add(_sliderAo1);
                _sliderAo1.SetBinding(Slider.ValueProperty, new Binding("Self", BindingMode.Default, new DoublePropertyValueConverter(), "Sensor.Parameter1"));
                var valueChanges1 = Observable.FromEventPattern<ValueChangedEventArgs>(_sliderAo1, "ValueChanged");
                var throttledValues1 = valueChanges1
                    .Select(eventPattern => eventPattern.EventArgs.NewValue)
                    .Throttle(TimeSpan.FromMilliseconds(150));
                throttledValues1.ObserveOn(SynchronizationContext.Current)
                    .Subscribe(SliderAo1_ValueChanged);
                
                
                // This switch is bound to Sensor.Parameter2 and reports through its own handler,
                // separate from the digital output switch.
                Switch switchDo = new Switch() { HorizontalOptions = LayoutOptions.EndAndExpand };
                cellWrapper.Children.Add(switchDo);
                switchDo.SetBinding(Switch.IsToggledProperty, new Binding("Self", BindingMode.Default, new BooleanPropertyValueConverter(), "Sensor.Parameter2"));
                switchDo.Toggled += switchDoDimmer_Toggled;
            } else
            if (moduleView.ModuleType.Equals("MT_RGB_DIMMER")) {
                if (bShowAdditionalInfo == true) {
                    foreach (ParameterViewModel pView in moduleView.Parameters) {
                        if (pView.Name.IndexOf("Sensor.") == 0) {
                            moduleView.UpdateDateTime(pView.Timestamp);
                            // Parameters 1 to 3 drive the three sliders and Parameter4 drives the
                            // switch, so only parameters beyond those four get labels.
                            if (!pView.Name.Equals("Sensor.Parameter1")
                                    && !pView.Name.Equals("Sensor.Parameter2")
                                    && !pView.Name.Equals("Sensor.Parameter3")
                                    && !pView.Name.Equals("Sensor.Parameter4")) {
                                Label lblAdditional = new Label {
                                    Style = (Style)Xamarin.Forms.Application.Current.Resources["labelCelAdditionalStyle"],
                                };
                                lblAdditional.SetBinding(Label.TextProperty, new Binding("Self", BindingMode.Default, new PropertyValueConverter(), pView.Name));
                                cellWrapper.Children.Add(lblAdditional);
                                moduleView.UpdateDateTime(pView.Timestamp);
                            }
                        }
                    }
                }
                // All three sliders share one range and one step, read from the same settings keys
                // as the dimmer.
                double dMin = 0;
                double dMax = 100;
                double dStep = 1;
                foreach (ParameterViewModel pView in moduleView.Parameters) {
                    if (pView.Name.Equals("Settings.SliderStep")) {
                        double.TryParse(pView.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dStep);
                        continue;
                    }

                    if (pView.Name.Equals("Settings.SliderMinValue")) {
                        double.TryParse(pView.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dMin);
                        continue;
                    }

                    if (pView.Name.Equals("Settings.SliderMaxValue")) {
                        double.TryParse(pView.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dMax);
                        continue;
                    }
                }
                if (dStep == 0)
                    dStep = 1;

                _sliderAo1 = new Slider(dMin, dMax, dMin);
                cellWrapper.Children.Add(_sliderAo1);
                _sliderAo1.SetBinding(Slider.ValueProperty, new Binding("Self", BindingMode.Default, new DoublePropertyValueConverter(), "Sensor.Parameter1"));
                var valueChanges1 = Observable.FromEventPattern<ValueChangedEventArgs>(_sliderAo1, "ValueChanged");
                var throttledValues1 = valueChanges1
                    .Select(eventPattern => eventPattern.EventArgs.NewValue)
                    .Throttle(TimeSpan.FromMilliseconds(150));
                throttledValues1.ObserveOn(SynchronizationContext.Current)
                    .Subscribe(SliderAo1_ValueChanged);

                // The same pipeline as the first slider: a 150 ms throttle, then back to the UI
                // context, bound to Sensor.Parameter2.
                _sliderAo2 = new Slider(dMin, dMax, dMin);
                cellWrapper.Children.Add(_sliderAo2);
                _sliderAo2.SetBinding(Slider.ValueProperty, new Binding("Self", BindingMode.Default, new DoublePropertyValueConverter(), "Sensor.Parameter2"));
                var valueChanges2 = Observable.FromEventPattern<ValueChangedEventArgs>(_sliderAo2, "ValueChanged");
                var throttledValues2 = valueChanges2
                    .Select(eventPattern => eventPattern.EventArgs.NewValue)
                    .Throttle(TimeSpan.FromMilliseconds(150));
                throttledValues2.ObserveOn(SynchronizationContext.Current)
                    .Subscribe(SliderAo2_ValueChanged);

                // The third slider is bound to Sensor.Parameter3 and handled by
                // SliderAo3_ValueChanged.
                _sliderAo3 = new Slider(dMin, dMax, dMin);
                cellWrapper.Children.Add(_sliderAo3);
                _sliderAo3.SetBinding(Slider.ValueProperty, new Binding("Self", BindingMode.Default, new DoublePropertyValueConverter(), "Sensor.Parameter3"));
                var valueChanges3 = Observable.FromEventPattern<ValueChangedEventArgs>(_sliderAo3, "ValueChanged");
                var throttledValues3 = valueChanges3
                    .Select(eventPattern => eventPattern.EventArgs.NewValue)
                    .Throttle(TimeSpan.FromMilliseconds(150));
                throttledValues3.ObserveOn(SynchronizationContext.Current)
                    .Subscribe(SliderAo3_ValueChanged);


                // Bound to Sensor.Parameter4, so it acts on the fourth parameter and not on any of
                // the slider values.
                Switch switchDo = new Switch() { HorizontalOptions = LayoutOptions.EndAndExpand };
                cellWrapper.Children.Add(switchDo);
                switchDo.SetBinding(Switch.IsToggledProperty, new Binding("Self", BindingMode.Default, new BooleanPropertyValueConverter(), "Sensor.Parameter4"));
                switchDo.Toggled += switchDo4Dimmer_Toggled;
            } else
            if (moduleView.ModuleType.Equals("MT_IMAGE")) {
                if (bShowAdditionalInfo == true) {
                    foreach (ParameterViewModel pView in moduleView.Parameters) {
                        if (pView.Name.IndexOf("Sensor.") == 0) {
                            moduleView.UpdateDateTime(pView.Timestamp);
                            if (!pView.Name.Equals("Sensor.Parameter1")) {
                                Label lblAdditional = new Label {
                                    Style = (Style)Xamarin.Forms.Application.Current.Resources["labelCelAdditionalStyle"],
                                };
                                lblAdditional.SetBinding(Label.TextProperty, new Binding("Self", BindingMode.Default, new PropertyValueConverter(), pView.Name));
                                cellWrapper.Children.Add(lblAdditional);
                                moduleView.UpdateDateTime(pView.Timestamp);
                            }
                        }
                    }
                }
                // A zero-day cache duration and RetryCount 0 mean each image is loaded fresh with
                // a single attempt. DownsampleToViewSize scales it to the view, and AspectFill
                // fills the space.
                var imgBig = new CachedImage {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    CacheDuration = TimeSpan.FromDays(0),
                    DownsampleToViewSize = true,
                    RetryCount = 0,
                    RetryDelay = 250,
                    Aspect = Aspect.AspectFill,
                    BitmapOptimizations = false,
                };
                cellWrapper.Children.Add(imgBig);
                // ImagePropertyValueConverter makes the image source from Sensor.Parameter1.
                imgBig.SetBinding(CachedImage.SourceProperty, new Binding("Self", BindingMode.Default, new ImagePropertyValueConverter(), "Sensor.Parameter1"));
            } else {
                // For an unknown type, every "Sensor." parameter gets a label, including
                // Parameter1. This happens even when ShowAdditionalParameters is off.
                foreach (ParameterViewModel pView in moduleView.Parameters) {
                    if (pView.Name.IndexOf("Sensor.") == 0) {
                        moduleView.UpdateDateTime(pView.Timestamp);
                        Label lblAdditional = new Label {
                            Style = (Style)Xamarin.Forms.Application.Current.Resources["labelCelAdditionalStyle"],
                        };
                        lblAdditional.SetBinding(Label.TextProperty, new Binding("Self", BindingMode.Default, new PropertyValueConverter(), pView.Name));
                        cellWrapper.Children.Add(lblAdditional);
                        moduleView.UpdateDateTime(pView.Timestamp);
                    }
                }
            }

            // Assigned last, once every child has been added to the wrapper.
            View = cellWrapper;
        }

        /// <summary>
        /// Walks six Parent levels up from the cell and pushes a ChartPage onto the Detail
        /// navigation only if that ancestor's exact type is MainPage. A subclass or a different
        /// tree depth means nothing is pushed.
        /// </summary>
        private async void ChartBtn_Clicked(object sender, EventArgs e) {
            if (Parent.Parent.Parent.Parent.Parent.Parent.GetType() == typeof(EasyIoTCloud.Pages.MainPage)) {
                await ((MainPage)Parent.Parent.Parent.Parent.Parent.Parent) .Detail.Navigation.PushAsync(new ChartPage());
            }
        }

        /// <summary>
        /// Runs on the UI context with the throttled value. It snaps the value to the step, and it
        /// sends only when the slider already holds the snapped value. Example with step 0.5 and a
        /// drag to 37.3: 37.3 / 0.5 = 74.6, which rounds to 75, giving 37.5. Since 37.5 differs
        /// from 37.3, nothing is sent and Value is set to 37.5. That raises ValueChanged again, and
        /// 150 ms later this method sees 37.5, which matches, so "37.5" is sent.
        /// </summary>
        private void SliderAo1_ValueChanged(double newValue) {
            // The step is looked up again on every change, with the same rule: unparsable or zero
            // becomes 1.
            double dStep = 1;

            foreach (ParameterViewModel pView in _moduleView.Parameters) {
                if (pView.Name.Equals("Settings.SliderStep")) {
                    double.TryParse(pView.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dStep);
                    break;
                }
            }
            if (dStep == 0)
                dStep = 1;

            // Math.Round uses round-half-to-even by default. With step 1, a value of 2.5 snaps to
            // 2 and 3.5 snaps to 4.
            double res = Math.Round(newValue / dStep);
            // Rounding to two decimals before the exact comparison removes floating-point noise
            // from res * dStep. For example, 3 * 0.1 gives 0.30000000000000004, which becomes 0.3.
            if (Math.Round(res * dStep, 2) == _sliderAo1.Value) {
                foreach (ParameterViewModel pView in _moduleView.Parameters) {
                    if (pView.Name.Equals("Sensor.Parameter1")) {
                        // While DisableEvents is set on Sensor.Parameter1, nothing is sent, but
                        // the slider is still snapped below.
                        if (pView.DisableEvents)
                            break;
                        // Invariant culture keeps a dot as the decimal separator in the sent
                        // value, whatever the device locale.
                        EasyIoTCloud.Data.WsHelper.Instance.ControlLevel(pView.Id, _sliderAo1.Value.ToString(CultureInfo.InvariantCulture));
                        break;
                    }
                }
            }
            // Runs on both paths. When the value is not yet snapped, this assignment raises the
            // second ValueChanged that leads to the send.
            _sliderAo1.Value = Math.Round(res * dStep, 2);
        }
        /// <summary>
        /// Same snap-then-send logic as the first slider, applied to the second slider and
        /// Sensor.Parameter2, using the shared Settings.SliderStep.
        /// </summary>
        private void SliderAo2_ValueChanged(double newValue) {
            double dStep = 1;

            foreach (ParameterViewModel pView in _moduleView.Parameters) {
                if (pView.Name.Equals("Settings.SliderStep")) {
                    double.TryParse(pView.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dStep);
                    break;
                }
            }
            if (dStep == 0)
                dStep = 1;
            
            double res = Math.Round(newValue / dStep);
            // The comparison uses this slider's own current value, so each of the three sliders
            // snaps and sends on its own.
            if (Math.Round(res * dStep, 2) == _sliderAo2.Value) {
                foreach (ParameterViewModel pView in _moduleView.Parameters) {
                    if (pView.Name.Equals("Sensor.Parameter2")) {
                        if (pView.DisableEvents)
                            break;
                        EasyIoTCloud.Data.WsHelper.Instance.ControlLevel(pView.Id, _sliderAo2.Value.ToString(CultureInfo.InvariantCulture));
                        break;
                    }
                }
            }
            _sliderAo2.Value = Math.Round(res * dStep, 2);
        }
        /// <summary>
        /// Same logic for the third RGB slider, sending Sensor.Parameter3.
        /// </summary>
        private void SliderAo3_ValueChanged(double newValue) {
            double dStep = 1;

            foreach (ParameterViewModel pView in _moduleView.Parameters) {
                if (pView.Name.Equals("Settings.SliderStep")) {
                    double.TryParse(pView.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dStep);
                    break;
                }
            }
            if (dStep == 0)
                dStep = 1;
            
            double res = Math.Round(newValue / dStep);
            if (Math.Round(res * dStep, 2) == _sliderAo3.Value) {
                foreach (ParameterViewModel pView in _moduleView.Parameters) {
                    if (pView.Name.Equals("Sensor.Parameter3")) {
                        if (pView.DisableEvents)
                            break;
                        EasyIoTCloud.Data.WsHelper.Instance.ControlLevel(pView.Id, _sliderAo3.Value.ToString(CultureInfo.InvariantCulture));
                        break;
                    }
                }
            }
            _sliderAo3.Value = Math.Round(res * dStep, 2);
        }

        /// <summary>
        /// Sends the new switch state as "1" or "0" for the first Sensor.Parameter1. If no such
        /// parameter exists, or its DisableEvents is set, nothing is sent.
        /// </summary>
        private void SwitchDo_Toggled(object sender, ToggledEventArgs e) {
            foreach (ParameterViewModel pView in _moduleView.Parameters) {
                if (pView.Name.Equals("Sensor.Parameter1")) {
                    if (pView.DisableEvents)
                        return;
                    EasyIoTCloud.Data.WsHelper.Instance.ControlLevel(pView.Id, (e.Value) ? "1" : "0");
                    return;
                }
            }
        }
        /// <summary>
        /// The dimmer's on/off switch, matched to Sensor.Parameter2 and sent with the same "1"/"0"
        /// encoding.
        /// </summary>
        private void switchDoDimmer_Toggled(object sender, ToggledEventArgs e) {
            foreach (ParameterViewModel pView in _moduleView.Parameters) {
                if (pView.Name.Equals("Sensor.Parameter2")) {
                    if (pView.DisableEvents)
                        return;
                    EasyIoTCloud.Data.WsHelper.Instance.ControlLevel(pView.Id, (e.Value) ? "1" : "0");
                    return;
                }
            }
        }
        /// <summary>
        /// The RGB dimmer's switch, which sends its state for Sensor.Parameter4.
        /// </summary>
        private void switchDo4Dimmer_Toggled(object sender, ToggledEventArgs e) {
            foreach (ParameterViewModel pView in _moduleView.Parameters) {
                if (pView.Name.Equals("Sensor.Parameter4")) {
                    if (pView.DisableEvents)
                        return;
                    EasyIoTCloud.Data.WsHelper.Instance.ControlLevel(pView.Id, (e.Value) ? "1" : "0");
                    return;
                }
            }
        }
    }
}
