/*
 * Attached properties that give any Xamarin.Forms view three behaviours: I18N rewrites the named
 * string properties through the registered ITranslationService, ValidateOn tints an Entry from a
 * view model's INotifyDataErrorInfo errors, and Execute wires textual commands to the view's
 * events. CommandHelper splits an Execute string into CommandContext objects, and ExecuteChanged
 * attaches a handler per command through TryAttachActionToEvent and ConditionalEventHandler. When
 * the event fires, the handler disables the source, builds a dictionary of $-variables, rewrites
 * $parent{Type} and $name{x} references, evaluates the expression with LambdaParser and re-enables
 * the source. TargetContext, when set, replaces the source's binding context as $bindingContext.
 */
using LanvaTro.Common.I18N;
using LanvaTro.Common.XamarinForms.Services;
using Newtonsoft.Json;
using NReco.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using static LanvaTro.Common.XamarinForms.Behaviors.ViewActions;

namespace LanvaTro.Common.XamarinForms.Behaviors
{
    public static class ViewActions
    {
        /// <summary>
        /// Holds comma-separated names of public properties, such as Text,Placeholder, whose
        /// current string values are translated once each time this value changes.
        /// </summary>
        public static readonly BindableProperty I18NProperty = BindableProperty.CreateAttached("I18N", typeof(string), typeof(ViewActions), null, propertyChanged: I18NChanged);
        /// <summary>
        /// Holds the view-model property name whose validation errors decide an Entry's background
        /// colour.
        /// </summary>
        public static readonly BindableProperty ValidateOnProperty = BindableProperty.CreateAttached("ValidateOn", typeof(string), typeof(ViewActions), null, propertyChanged: ValidateOnChanged);
        /// <summary>
        /// Holds one or more commands, either as JSON or in the "[event] = [expression]" text form,
        /// which ExecuteChanged attaches to the view's events.
        /// </summary>
        public static readonly BindableProperty ExecuteProperty = BindableProperty.CreateAttached("Execute", typeof(string), typeof(ViewActions), null, propertyChanged: ExecuteChanged);
        /// <summary>
        /// Optional object used as $bindingContext instead of the view's own BindingContext; it is
        /// read each time an event fires, so later changes take effect.
        /// </summary>
        public static readonly BindableProperty TargetContextProperty = BindableProperty.CreateAttached("TargetContext", typeof(object), typeof(ViewActions), null);
        /// <summary>
        /// Optional word before the event name; SilentEvent leaves the source enabled while the
        /// command runs.
        /// </summary>
        private enum TriggerType
        {
            Event,
            SilentEvent
        }

        /// <summary>
        /// The prefix accepted before a command body; a prefix naming no member makes Enum.Parse
        /// throw.
        /// </summary>
        private enum ActionType
        {
            Action
        }

        /// <summary>
        /// One parsed command: the event to listen to, the expression to evaluate, whether to
        /// disable the source meanwhile and an optional debounce delay.
        /// </summary>
        private class CommandContext
        {

            /// <summary>
            /// Lets Json.NET create instances when CommandHelper deserializes JSON commands and
            /// then fill the public setters; DisableSource keeps its true default unless the JSON
            /// sets it.
            /// </summary>
            public CommandContext()
            {
                
            }
            public CommandContext(string command)
            {
                _command = command;
                // Expects text like "[Clicked] = [Save()]": the first bracket gives the event, the
                // last gives the body. At least one character must stand on each side of the '=',
                // so "[Clicked]=[Save()]" does not match and throws.
                var commandParts = Regex.Match(command, @"\[(?<event>.+)\].+\=.+\[(?<cmdBody>.+)\]");
                if (!commandParts.Success)
                {
                    throw new Exception("Please check ViewAction.Execute syntax, Failed to find any commands in: " + command);
                }
                var eventStr = commandParts.Groups["event"].Value;
                var cmdBodyStr = commandParts.Groups["cmdBody"].Value;
                // Finds an optional leading type word; the greedy match ends at the last
                // whitespace preceded by a character other than a comma or whitespace. For
                // "SilentEvent Clicked" it captures "SilentEvent ", for "Clicked" it finds
                // nothing, and in "Do(a, b)" the space after the comma is not taken as a prefix.
                var NameSpaceTypeRegEx = new Regex(@"(.+[^,\s])\s+", RegexOptions.CultureInvariant);
                var eventType = NameSpaceTypeRegEx.Match(eventStr.Trim());
                TriggerType triggerType;
                // A match must name a TriggerType member, otherwise Enum.Parse throws; Replace
                // then strips that prefix, leaving "Clicked" as the event name.
                if (eventType.Length > 0)
                {
                    triggerType = (TriggerType)Enum.Parse(typeof(TriggerType), eventType.Value.Trim());
                    Event = eventStr.Trim().Replace(eventType.Value, string.Empty).Trim();
                }
                else
                {
                    triggerType = TriggerType.Event;
                    Event = eventStr.Trim();
                }

                // SilentEvent is the only trigger that clears DisableSource; Event keeps the
                // default true.
                if (triggerType == TriggerType.SilentEvent)
                {
                    DisableSource = false;
                }

                // The body follows the same prefix rule, so whitespace inside the expression after
                // anything but a comma is read as a prefix: "Save(x == 1)" yields the prefix
                // "Save(x ==", which Enum.Parse rejects.
                var cmdBodyType = NameSpaceTypeRegEx.Match(cmdBodyStr.Trim());
                if (cmdBodyType.Length > 0)
                {
                    ActionType = (ActionType)Enum.Parse(typeof(ActionType), cmdBodyType.Value.Trim());
                    Action = cmdBodyStr.Trim().Replace(cmdBodyType.Value, string.Empty).Trim();

                }
                else
                {
                    ActionType = ActionType.Action;
                    Action = cmdBodyStr.Trim();
                }
            }

            private readonly string _command;
            public string Action { get; set; }
            public ActionType ActionType { get; set; }
            public string Event { get; set; }
            /// <summary>
            /// True by default, so the handler turns off the source's IsEnabled while the command
            /// runs.
            /// </summary>
            public bool DisableSource { get; set; } = true;

            /// <summary>
            /// Set only through JSON commands; the bracket syntax leaves it at 0. A value above
            /// zero sends events through a DebounceDispatcher.
            /// </summary>
            public int Delay { get; set; }
        }
        /// <summary>
        /// Helps unpack all the commands
        /// </summary>
        private class CommandHelper
        {
            public CommandHelper(string commandString)
            {
                Commands = new List<CommandContext>();

                // JSON input is deserialized straight into CommandContext objects, so its keys are
                // the property names Event, Action, ActionType, DisableSource and Delay.
                if(commandString.ValidateJSON())
                {
                    // A single object such as {"Event":"Clicked","Action":"Save()","Delay":300} is
                    // wrapped in brackets so it deserializes as a one-item list.
                    if(!commandString.Trim().StartsWith("["))
                    {
                        //check if multiple objects
                        commandString = $"[{commandString}]";
                    }
                    Commands = JsonConvert.DeserializeObject<List<CommandContext>>(commandString);
                    return;
                }
                // Drops a semicolon written just before a closing bracket, so "[Clicked] =
                // [Save();]" keeps its body whole through the split on ';'.
                commandString = commandString.Replace(";]", "]");
                // Each remaining semicolon separates commands: "[Clicked] = [Save()];[Focused] =
                // [Load()]" gives two CommandContext objects.
                var commandStrings = commandString?.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList() ?? new List<string>();
                foreach (var command in commandStrings)
                {
                    Commands.Add(new CommandContext(command));
                }
            }
            public List<CommandContext> Commands { get; }
        }
        /// <summary>
        /// Translates once per change of I18N, using the value each named property holds at that
        /// moment; later writes to those properties are not translated again. Names are not
        /// trimmed, so "Text, Placeholder" looks up " Placeholder", finds no property and skips it.
        /// </summary>
        private static void I18NChanged(BindableObject d, object oldValue, object newValue)
        {
            if (newValue.IsNotNull())
            {
                // Allow users to comma separate properties
                foreach (string propertyName in newValue.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Find matching property on the attached control
                    PropertyInfo i18nProperty = d.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);

                    if (i18nProperty.IsNotNull())
                    {
                        // The cast requires a string property; ITranslationService is resolved
                        // through DependencyService for each property.
                        string originalTranslation = (string)i18nProperty.GetValue(d);
                        var translationService = DependencyService.Resolve<ITranslationService>();
                        i18nProperty.SetValue(d, translationService.Translate(originalTranslation));
                    }
                }
            }
        }
        

        /// <summary>
        /// Colours an Entry only when the view model raises ErrorsChanged for the named property,
        /// so the Entry keeps its colour until the first such event.
        /// </summary>
        private static void ValidateOnChanged(BindableObject d, object oldValue, object newValue)
        {
            // With errors ["Required"] the Entry turns LightPink, and with none it turns
            // LightGreen; only string errors are counted, and views other than Entry are left
            // unchanged.
            EventHandler<DataErrorsChangedEventArgs> errorsChangedHandler = (s, args) =>
            {
                if (args.PropertyName == (string)newValue)
                {
                    if (d.BindingContext is INotifyDataErrorInfo viewModelWithErrors)
                    {
                        List<string> errors = viewModelWithErrors.GetErrors(args.PropertyName).OfType<string>().ToList();
                        if (d is Entry entry)
                        {
                            if(errors.Any())
                            {
                                entry.BackgroundColor = Color.LightPink;
                            }
                            else
                            {
                                entry.BackgroundColor = Color.LightGreen;
                            }
                        }
                    }
                }
            };
            
            // Subscribes to each INotifyDataErrorInfo binding context the view receives later.
            d.BindingContextChanged += (s, args) =>
            {
                if (d.BindingContext is INotifyDataErrorInfo viewModelWithErrors)
                {
                    viewModelWithErrors.ErrorsChanged += errorsChangedHandler;
                }
            };
            // Covers a binding context that was already set before ValidateOn was assigned.
            if (d.BindingContext.IsNotNull())
            {
                if (d.BindingContext is INotifyDataErrorInfo viewModelWithErrors)
                {
                    viewModelWithErrors.ErrorsChanged += errorsChangedHandler;
                }
            }
            
        }

        /// <summary>
        /// Resolves the BindableProperty static field on the object's runtime type.
        /// </summary>
        public static BindableProperty GetBindablePropertyByName(BindableObject BindableObject, string dpName)
        {
            return GetBindablePropertyByName(BindableObject.GetType(), dpName);
        }
        /// <summary>
        /// dpName is the field name, e.g. "IsEnabledProperty", not the property name;
        /// FlattenHierarchy finds fields declared on base classes such as VisualElement. Returns
        /// null when no public static field matches or its value is not a BindableProperty.
        /// </summary>
        public static BindableProperty GetBindablePropertyByName(Type BindableObjectType, string dpName)
        {
            BindableProperty retVal = null;

            FieldInfo info = BindableObjectType.GetField(dpName,
                BindingFlags.Static |
                BindingFlags.Public |
                BindingFlags.FlattenHierarchy);
            if (info != null)
            {
                retVal = info.GetValue(null) as BindableProperty;
            }

            return retVal;
        }

        public static string GetI18N(BindableObject obj)
        {
            return (string)obj.GetValue(I18NProperty);
        }

        public static void SetI18N(BindableObject obj, string value)
        {
            obj.SetValue(I18NProperty, value);
        }

        public static string GetValidateOn(BindableObject obj)
        {
            return (string)obj.GetValue(ValidateOnProperty);
        }

        public static void SetValidateOn(BindableObject obj, string value)
        {
            obj.SetValue(ValidateOnProperty, value);
        }
        public static string GetExecute(BindableObject obj)
        {
            return (string)obj.GetValue(ExecuteProperty);
        }

        public static void SetExecute(BindableObject obj, string value)
        {
            obj.SetValue(ExecuteProperty, value);
        }

        public static object GetTargetContext(BindableObject obj)
        {
            return obj.GetValue(TargetContextProperty);
        }

        public static void SetTargetContext(BindableObject obj, object value)
        {
            obj.SetValue(TargetContextProperty, value);
        }

        /// <summary>
        /// Runs when Execute changes; a null value, a null target or a target that is not an
        /// Element does nothing.
        /// </summary>
        private static void ExecuteChanged(BindableObject bObj, object oldValue, object newValue)
        {
            if (newValue == null || bObj == null)
                return;
            
            if (bObj is Element obj)
            {
                // Syntax errors in the command text throw here, outside the handler's try block,
                // so they surface when the property is set rather than being traced.
                var cmdHelper = new CommandHelper(newValue.ToString());
                // One LambdaParser instance serves every command of this element.
                var eventPropFunc = new LambdaParser();
                foreach (var cmd in cmdHelper.Commands)
                {
                    // async void: no caller awaits it, so every failure inside is caught and
                    // traced.
                    async void handler (object sender, object args)
                    {
                        var targetCode = cmd.Action;
                        Binding originalBinding = null;
                        // IsEnabledProperty is looked up by field name; dProp stays null when
                        // DisableSource is false, which skips both disabling and restoring.
                        BindableProperty dProp = cmd.DisableSource ? GetBindablePropertyByName(bObj, "IsEnabledProperty") : null;
                        try
                        {
                            if (dProp != null)
                            {
                                 originalBinding = bObj.GetBinding(dProp);
                                // A bound IsEnabled is temporarily bound to an object whose
                                // Enabled is false, so the original binding can be put back
                                // afterwards; an unbound one is simply set to false.
                                if (originalBinding != null)
                                {
                                    bObj.SetBinding(dProp, new Binding
                                    {
                                        Source = new {Enabled = false},
                                        Path = "Enabled"
                                    });
                                }
                                else
                                {
                                    bObj.SetValue(dProp, false);
                                }
                            }


                            var suppliedContext =  bObj.GetValue(TargetContextProperty);
                            // Uses the nearest Page ancestor (the element itself if it is a Page),
                            // falling back to the navigation service's current page; View and Page
                            // receive the same object.
                            var page = GetHierarchialParent<Page>(obj) ?? DependencyService.Resolve<INavigationService>().GetCurrentPage();
                            var context = new ExecutionContext()
                                          {
                                              View = page,
                                              ViewBindingContext = page?.BindingContext,
                                              Page = page,
                                              PageBindingContext = page?.BindingContext,
                                              Source = bObj,
                                              Sender = sender,
                                              EventArgs = args,
                                              BindingContext = suppliedContext ?? bObj.GetType().GetProperty("BindingContext")?.GetValue(bObj)
                                          };
                            // Variables the expression can refer to; ParseEnum exposes
                            // _enumParser, which takes a "Type.Value" string and can be used
                            // inside call arguments.
                            var estate = new Dictionary<string, object>()
                            {
                                {"$view",  context.View},
                                {"$viewBindingContext", context.ViewBindingContext},
                                {"$page", context.Page},
                                {"$pageBindingContext", context.PageBindingContext},
                                {"$source", context.Source},
                                {"$this", context.Sender},
                                {"$eventArgs", context.EventArgs},
                                {"$bindingContext", context.BindingContext},
                                {"$executionContext", context},
                                {"ParseEnum", _enumParser}
                            };

                            //parse and clean up
                            int dynamicid = 0;
                            // Each $parent{Type} reference, with the keyword in any case, becomes
                            // a fresh variable: "$parent{Grid}.BindingContext.Save()" turns into
                            // "$dynamic0.BindingContext.Save()", with the nearest Grid ancestor
                            // stored under $dynamic0. A missing ancestor throws and is traced by
                            // the catch below.
                            var parentRegEx = new Regex(@"\$[Pp][Aa][Rr][Ee][Nn][Tt]\{(?<findObj>\w+)\}");
                            foreach (Match match in Regex.Matches(targetCode, parentRegEx.ToString()))
                            {
                                var nameSpaceRef = match.ToString();
                                var findObj = match.Groups["findObj"].Value;

                                

                                var targetObj = GetParentByTypeName(obj, findObj);
                                if (targetObj == null)
                                {
                                    throw new Exception("Could not find " + nameSpaceRef);
                                }
                                var newname = $"$dynamic{dynamicid++}";

                                estate.Add(newname, targetObj);
                                // Replace rewrites every occurrence of the same reference at once;
                                // the matches were taken from the string as it stood before the
                                // loop, so the rewrites do not disturb iteration.
                                targetCode = targetCode.Replace(nameSpaceRef, newname);
                            }
                            var NameRegEx = new Regex(@"\$[Nn][Aa][Mm][Ee]\{(?<findObj>\w+)\}");
                            foreach (Match match in Regex.Matches(targetCode, NameRegEx.ToString()))
                            {
                                var nameSpaceRef = match.ToString();
                                var findObj = match.Groups["findObj"].Value;
                                

                                // $name{x} references resolve through FindByName on each ancestor,
                                // continuing the same dynamicid counter so keys do not repeat.
                                var targetObj = GetObjectByName(obj, findObj);
                                if (targetObj == null)
                                {
                                    throw new Exception("Could not find " + nameSpaceRef);
                                }
                                var newname = $"$dynamic{dynamicid++}";
                                
                                estate.Add(newname, targetObj);
                                targetCode = targetCode.Replace(nameSpaceRef, newname);
                            }
                            // A bare expression runs against the binding context: "Save()" becomes
                            // "$bindingContext.Save()".
                            if (!targetCode.Trim().StartsWith("$"))
                            {
                                targetCode = "$bindingContext." + targetCode;
                            }


                            // The text before the first '.' must be a key with a non-null value;
                            // for "$bindingContext.Save()" with no binding context, the call is
                            // skipped with a trace, and finally still restores IsEnabled.
                            var firstArg = targetCode.Split('.').First();
                            if (!estate.ContainsKey(firstArg) || estate[firstArg] == null)
                            {
                                Trace.WriteLine($"ViewAction.Execute Error: {firstArg} is null, when executing [{targetCode}]");
                                return;
                            }


                            // Only a Task result is awaited; any other result is discarded.
                            if (eventPropFunc.Eval(targetCode, estate) is Task task)
                            {
                                // ConfigureAwait(true) resumes on the captured context, so the
                                // finally block touches the view from there.
                                await task.ConfigureAwait(true);
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine($"ViewAction.Execute Error: {e}, when executing [{targetCode}]");
                        }
                        finally
                        {
                            // Restores the original binding if there was one; otherwise IsEnabled
                            // is set to true whatever it held before.
                            if (dProp != null)
                            {
                                if (originalBinding != null)
                                {
                                    bObj.SetBinding(dProp, originalBinding);
                                }
                                else
                                {
                                    bObj.SetValue(dProp, true);
                                }
                            }
                        }
                    }
                    // Each command gets its own dispatcher, so debouncing one command does not
                    // hold back another.
                    if (cmd.Delay > 0)
                    {
                        var dispatcher = new DebounceDispatcher();
                        void debounceHandler(object sender, object args)
                        {
                            dispatcher.Debounce(cmd.Delay,
                                x =>
                                {
                                    handler(sender, args);
                                }, null);
                        }
                        TryAttachActionToEvent(bObj, cmd.Event, debounceHandler);
                    }
                    else
                    {
                        TryAttachActionToEvent(bObj, cmd.Event, handler);
                    }
                }
            }
        }

        /// <summary>
        /// Splits "Namespace.Type.Value" at the last dot and searches every loaded assembly for
        /// types whose full name ends with the type part: "DeviceOrientation.Portrait" gives type
        /// text "DeviceOrientation" and value "Portrait". Text without a dot makes Substring throw.
        /// </summary>
        static readonly Func<string, object> _enumParser = s =>
        {
            var sType = s.Substring(0, s.LastIndexOf('.'));
            var sVal = s.Substring(s.LastIndexOf('.') + 1);
            var types = AppDomain.CurrentDomain.GetAssemblies().Reverse()
                                 .SelectMany(x =>
                                             {
                                                 try
                                                 {
                                                     // Assemblies whose types cannot be loaded are
                                                     // skipped instead of failing the search.
                                                     return x.GetTypes();
                                                 }
                                                 catch (Exception)
                                                 {
                                                     return Enumerable.Empty<Type>();
                                                 }
                                             })
                                 .Where(x => x.FullName.EndsWith(sType));
            // Exactly one matching type is required: several matches throw and ask for more of the
            // namespace, while no match, or a value TryParse rejects, throws the not-found error.
            if (types.Count() == 1 && sVal.TryParse(types.First(), out object eVal))
            {
                return eVal;
            }
            if (types.Count() > 1)
            {
                throw new Exception("Multiple types were found that end in " + sType + ", please add more of the Type namespace to select a specific type");
            }
            throw new Exception("Enum type was not found");
        };

        /// <summary>
        /// Searches the name scope of each ancestor, starting at the parent, and returns the first
        /// element with that name, or null at the root.
        /// </summary>
        private static Element GetObjectByName(Element obj, string name)
        {
            if (obj.Parent == null)
            {
                return null;
            }
            var parent = obj.Parent;
            if (parent != null && parent.FindByName(name) != null)
            {
                return (Element)parent.FindByName(name);
            }
            return GetObjectByName(obj.Parent, name);
        }

        /// <summary>
        /// Returns the nearest ancestor, excluding obj itself, whose type name ends with typeStr
        /// ignoring case, so "layout" matches a StackLayout; null at the root.
        /// </summary>
        private static Element GetParentByTypeName(Element obj, string typeStr)
        {
            if (obj.Parent == null)
            {
                return null;
            }
            if (obj.Parent.GetType().Name.EndsWith(typeStr, StringComparison.InvariantCultureIgnoreCase))
            {
                return obj.Parent;
            }
            return GetParentByTypeName(obj.Parent, typeStr);
        }
        /// <summary>
        /// Walks up from obj itself, returning the first element of type T, or default when the
        /// chain ends.
        /// </summary>
        private static T GetHierarchialParent<T>(Element obj) where T : Element
        {
            if (obj.IsNull())
            {
                return default(T);
            }
            if (obj is T match)
            {
                return match;
            }
            return GetHierarchialParent<T>(obj.Parent);
        }
        /// <summary>
        /// Attaches the action to event on the target object.
        /// </summary>
        /// <param name="targetObject">The target object you want to attach to an event.</param>
        /// <param name="eventName">The name of the event you want to attach to</param>
        /// <param name="act">The action to execute when called.</param>
        /// <returns>Success of failure of the mapping of an action to an event</returns>
        private static bool TryAttachActionToEvent(object targetObject, string eventName, Action<object, object> act)
        {
            try
            {
                Type targetType = targetObject.GetType();

                // Only public events are found by name; a missing event throws into the catch,
                // which returns false.
                EventInfo eventInfo = targetType.GetEvent(eventName);
                if (eventInfo == null)
                {
                    throw new Exception("Failed to find event " + eventName + " on type " + targetType.Name);
                }
    
                // Once you get the EventInfo, get the type that's needed for the event handler
                Type eventHandlerType = eventInfo.EventHandlerType;
                // The action is wrapped as EventHandler(object, EventArgs); relaxed delegate
                // binding lets that method bind to handler types whose args derive from EventArgs,
                // such as EventHandler<TextChangedEventArgs>.
                ConditionalEventHandler<EventArgs> target = new ConditionalEventHandler<EventArgs>(act);

                // Events whose argument type is not an EventArgs make CreateDelegate throw, ending
                // in the catch.
                MethodInfo handlerMethodInfo = target.GetType().GetMethod("EventHandler");

                // Bind the helper's EventHandler method to the delegate type of the event
                Delegate handlerDelegate = Delegate.CreateDelegate(eventHandlerType, target, handlerMethodInfo);

                // Subscribe to the event on the target object
                eventInfo.AddEventHandler(targetObject, handlerDelegate);
                return true;
            }
            catch (Exception ex)
            {
                // Failures are written to the console and reported as false; ExecuteChanged
                // ignores the result, so an unknown event name leaves that command unattached
                // without an exception.
                Console.WriteLine("Error: " + ex.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// Adapts an Action&lt;object, TEventArgs&gt; to a method with the standard event-handler
    /// signature so it can be bound by reflection.
    /// </summary>
    internal class ConditionalEventHandler<TEventArgs> where TEventArgs : EventArgs
    {
        private Action<object, TEventArgs> handler;

        public ConditionalEventHandler(Action<object, TEventArgs> handler)
        {
            this.handler = handler;
        }
        
        /// <summary>
        /// When false, incoming events are dropped without calling the wrapped action.
        /// </summary>
        public bool RaiseEvents { get; set; } = true;

        public void EventHandler(object sender, TEventArgs e)
        {
            if (!RaiseEvents)
            {
                return;
            }
            handler(sender, e);
        }
    }

    /// <summary>
    /// Snapshot of an event's surroundings, also exposed to expressions as $executionContext.
    /// </summary>
    public class ExecutionContext
    {
        public object BindingContext { get; set; }
        public object EventArgs { get; set; }
        public object Sender { get; set; }
        public object Source { get; set; }
        public object View { get; set; }
        public object ViewBindingContext { get; set; }
        public object Page { get; set; }
        public object PageBindingContext { get; set; }
    }
}
