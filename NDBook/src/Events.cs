/*
 * Runs an event bus keyed by name. Handlers are stored per event with their parameter and result
 * types, sorted by priority, and a send calls only handlers whose types match exactly. Handlers
 * come either from delegates passed to Subscribe or from attributed methods that
 * InitializeSubscriber finds on an object and calls by reflection. Unsubscribe only flags an
 * entry: Update removes flagged entries later, and scene unload drops every entry without
 * DontUnload. A send with RequireReceiver and no matching handler throws EventNotHandled. A
 * void-result send calls every match, while other sends take the result of the first match.
 */
using System;
using System.Collections.Generic;

// Менеджер событий
[AutoCreatedSingleton]
[DontDestroyOnLoad(true)]
sealed class Events : MonoBehaviourWrappedSingleton<Events> {

    public delegate void EventHandler();
    public delegate void EventHandler<P>(P parameter);
    public delegate R EventHandler<R, P>(P parameter);
    /// <summary>
    /// An async handler gets the parameter together with the result callback inside an
    /// AsyncEventParameter.
    /// </summary>
    public delegate void AsyncEventHandler<R, P>(AsyncEventParameter<R, P> parameter);

    /// <summary>
    /// Unsubscribe sets this so that Update runs a cleanup pass. Until then, the Removed flag keeps
    /// flagged entries from being called.
    /// </summary>
    private bool needRemoveSubscribers = false;

    //====================================================================================================
    // подписчики
    
    private Dictionary<string, List<SubscriberEntry>> subscribers = new Dictionary<string, List<SubscriberEntry>>();
    
    // получить список подписчиков события
    private List<SubscriberEntry> SubscribersOf(string eventName) {
        // Looking up an unknown event stores an empty list for it. A later send then finds the
        // name, calls nothing, and still reaches NotifyNoHandlers.
        List<SubscriberEntry> list = null;
        if (!subscribers.TryGetValue(eventName, out list)) {
            list = new List<SubscriberEntry>();
            subscribers.Add(eventName, list);
        }
        return list;
    }

    // подписка
    private IEventSubscriber SubscribeAny(string eventName, HandlerData handlerData) {
        handlerData.EventName = eventName;
        var list = SubscribersOf(eventName);
        var entry = new SubscriberEntry(handlerData);
        list.Add(entry);
        // The list is sorted after every add so that it stays in descending priority order.
        // List.Sort is not stable, so handlers with equal priority may not keep their subscription
        // order.
        ResortSubscribersByPriority(eventName);
        return entry;
    }

    // сортировка обработчиков
    private void ResortSubscribersByPriority(string eventName) {
        var list = SubscribersOf(eventName);
        // Comparing e2 to e1 gives descending order: priority 10 runs before 0, and 0 before -5.
        list.Sort((e1, e2) => {
            return e2.PriorityIndex.CompareTo(e1.PriorityIndex);
        });
    }

    // класс хранит информацию об обработчиках
    private class HandlerData {
        public bool CanCall<R, P>() {
            // Types must be equal, not just assignable: a handler for an object parameter is not
            // called by a send with a string parameter.
            return typeof(R) == ReturnType && typeof(P) == ParameterType;
        }
        public Type ReturnType;
        public Type ParameterType;
        public string EventName = string.Empty;
        public Delegate Caller;
        public bool IsAsync;
    }

    // класс для "завёртывания" обработчика и возвращающего результат метода
    private class CallWrap {
        /// <summary>
        /// Adapts a method found by reflection to the single object-in, object-out CallDelegate.
        /// </summary>
        public CallWrap(object p_target, System.Reflection.MethodInfo p_method) {
            Target = p_target;
            Method = p_method;
        }

        // вызов
        public object Call(object p_param) {
            object result = null;
            // A VoidType parameter means the method takes no arguments. A void method returns null
            // from Invoke, which is replaced by VoidType.Value so that void handlers never yield
            // null.
            if (ParameterType == typeof(VoidType)) {
                result = Method.Invoke(Target, null);
            } else {
                result = Method.Invoke(Target, new object[] { p_param });
            }
            if (ResultType == typeof(VoidType)) {
                return VoidType.Value;
            }
            return result;
        }

        public object Target;
        public System.Reflection.MethodInfo Method;
        public Type ResultType;
        public Type ParameterType;
    }

    // запись с информацией о подписке обработчика
    private class SubscriberEntry : IEventSubscriber {
        /// <summary>
        /// This is the token returned to subscribers. A priority set through it does not change the
        /// call order until the list is sorted again.
        /// </summary>
        public SubscriberEntry(HandlerData handler) {
            Handler = handler;
        }
        #region Члены IEventSubscriber
        void IEventSubscriber.DontUnload(bool dontUnload) {
            DontUnload = dontUnload;
        }
        int IEventSubscriber.Priority {
            get { return PriorityIndex; }
            set { PriorityIndex = value; }
        }
        void IEventSubscriber.Unsubscribe() {
            MonoBehaviourWrappedSingleton<Events>.Self.Unsubscribe(this);
        }
        #endregion
        public HandlerData Handler;
        public bool Removed;
        public bool DontUnload;
        public int PriorityIndex;
    }

    //====================================================================================================
    // экземпляр класса для хранения информации об обработчиках событий объекта
    private class SubscribersList : IEventSubscriber { 
        /// <summary>
        /// Groups all entries made for one object so that one Unsubscribe call flags them all. Its
        /// own Priority and DontUnload do nothing.
        /// </summary>
        private List<IEventSubscriber> m_subscribers = new List<IEventSubscriber>();
        public SubscribersList() { }

        #region Члены IEventSubscriber
        int IEventSubscriber.Priority {
            get {
                return -1;
            }
            set {
            }
        }

        void IEventSubscriber.DontUnload(bool dontUnload) {
        }

        void IEventSubscriber.Unsubscribe() {
            m_subscribers.ForEach(s => {
                s.Unsubscribe();
            });
            // Clearing the list after unsubscribing makes a second call do nothing.
            m_subscribers.Clear();
        }
        #endregion

        public void AddSubscriber(IEventSubscriber p_subscriber) {
            m_subscribers.Add(p_subscriber);
        }
    }

    //====================================================================================================
    
    // подписаться с возвращением результата, с параметром
    public IEventSubscriber Subscribe<R, P>(string eventName, EventHandler<R, P> eventHandler) {
        var hd = new HandlerData {
            ParameterType = typeof(P),
            ReturnType = typeof(R),
            Caller = eventHandler
        };
        return SubscribeAny(eventName, hd);
    }

    // подписаться с параметром (результат этоп подписки VoidType)
    public IEventSubscriber Subscribe<P>(string eventName, EventHandler<P> eventHandler) {
        // The handler is stored as one returning VoidType, so Send<P> reaches it, since Send uses
        // R = VoidType.
        return Subscribe<VoidType, P>(eventName, (parameter) => {
            eventHandler(parameter);
            return VoidType.Value;
        });
    }    

    // подписаться без параметра (результат этоп подписки VoidType)
    public IEventSubscriber Subscribe(string eventName, EventHandler eventHandler) {
        return Subscribe<VoidType, VoidType>(eventName, (parameter) => {
            eventHandler();
            return VoidType.Value;
        });
    }    

    // подписаться асинхронно с результатом и с параметром
    public IEventSubscriber SubscribeAsync<R, P>(string eventName, AsyncEventHandler<R, P> asyncEventHandler) {
        // Synchronous sends skip async entries, so only SendAsync calls them.
        var hd = new HandlerData {
            ParameterType = typeof(P),
            ReturnType = typeof(R),
            Caller = asyncEventHandler,
            IsAsync = true
        };
        return SubscribeAny(eventName, hd);
    }

    // отписаться
    public void Unsubscribe(IEventSubscriber p_subscriber) {
        // Each event's list is searched, and the first matching entry is flagged. The entry stays
        // in its list until the next Update, and an unknown subscriber is ignored.
        Inv.CheckNotNull(p_subscriber);
        foreach (var entries in subscribers.Values) {
            var idx = entries.FindIndex(entry => {
                return p_subscriber == entry;
            });
            if (idx >= 0) {
                entries[idx].Removed = true;
                needRemoveSubscribers = true;
                break;
            }
        }
    }

    //====================================================================================================

    // отправить событие с ответом (параметры, опции)
    public R SendR<R, P>(string eventName, P parameter, SendEventOptions sendOptions) {
        // This local shadows the field, which is reached here through this.subscribers.
        List<SubscriberEntry> subscribers = null;
        if (!this.subscribers.TryGetValue(eventName, out subscribers)) {
            NotifyNoHandlers<R, P>(eventName, sendOptions);
            return default(R);
        }
        bool isVoidReturnType = typeof(R) == typeof(VoidType);
        R result = default(R);
        // For VoidType results every matching handler is called. Otherwise only the first match
        // gives the result.
        if (isVoidReturnType) {
            // если событие вернёт VoidType, то все обработчики будут вызваны принудительно
            ProcessHandlersWithVoidReturn<P>(eventName, subscribers, ref parameter, sendOptions);
        } else {
            result = ProcessHandlers<R, P>(eventName, subscribers, ref parameter, sendOptions);
        }
        return result;
    }

    // отправить событие с ответом (параметры)
    public R SendR<R, P>(string eventName, P parameter) {
        // The shorter overloads default to RequireReceiver, so a send with no handler throws.
        return SendR<R, P>(eventName, parameter, SendEventOptions.RequireReceiver);
    }

    // отправить событие с ответом (опции)
    public R SendR<R>(string eventName, SendEventOptions sendOptions) {
        return SendR<R, VoidType>(eventName, VoidType.Value, sendOptions);
    }

    // отправить событие с ответом
    public R SendR<R>(string eventName) {
        return SendR<R>(eventName, SendEventOptions.RequireReceiver);
    }

    // отправить событие (параметры, опции)
    public void Send<P>(string eventName, P parameter, SendEventOptions sendOptions) {
        SendR<VoidType, P>(eventName, parameter, sendOptions);
    }

    // отправить событие (параметры)
    public void Send<P>(string eventName, P parameter) {
        Send(eventName, parameter, SendEventOptions.RequireReceiver);
    }

    // отправить событие (опции)
    public void Send(string eventName, SendEventOptions sendOptions) {
        Send(eventName, VoidType.Value, sendOptions);
    }

    // отправить событие
    public void Send(string eventName) {
        Send(eventName, SendEventOptions.RequireReceiver);
    }

    // отправить событие
    public void SendAsync<R, P>(string eventName, P parameter, EventHandler<R> handler, SendEventOptions sendOptions) {
        List<SubscriberEntry> subscribers = null;
        bool handled = false;
        // есть ли асинхронные обработчики
        if (this.subscribers.TryGetValue(eventName, out subscribers)) {
            // Fields are assigned on an unassigned local, so AsyncEventParameter is a struct and
            // each handler receives its own copy. Each handler decides when, or whether, to call
            // ResultHandler.
            AsyncEventParameter<R, P> param;
            param.Sender = null;
            param.Value = parameter;
            param.ResultHandler = handler;
            foreach (var subscriber in subscribers.ToArray()) {
                if (!subscriber.Removed && subscriber.Handler.IsAsync && subscriber.Handler.CanCall<R, P>()) {
                    subscriber.Handler.Caller.DynamicInvoke(new object[] { param });
                    handled = true;
                }
            }
        }
        bool isVoidReturnType = typeof(R) == typeof(VoidType);
        // если результат яавляется не void - не было обработчиков - шлём синхронно
        if (isVoidReturnType || !isVoidReturnType && !handled) {
            try {
                // ProcessHandlersAnyway carries RequireReceiver, so a missing synchronous handler
                // throws into the catch below; the requested options are applied further down.
                R result = SendR<R, P>(eventName, parameter, SendEventOptions.ProcessHandlersAnyway);
                handler(result);
                handled = true;
            } catch (EventNotHandled) {
            }
        }
        // With RequireReceiver this throws before the callback is called. Without it, the callback
        // still runs with default(R).
        if (!handled) {
            NotifyNoHandlers<R, P>(eventName, sendOptions);
            handler(default(R));
        }
    }

    // отправить событие
    public void SendAsync<R, P>(string eventName, P parameter, EventHandler<R> handler) {
        SendAsync(eventName, parameter, handler, SendEventOptions.RequireReceiver);
    }

    // обработка обработчиков с результатом VoidType
    private void ProcessHandlersWithVoidReturn<P>(string eventName, List<SubscriberEntry> subscribers, ref P parameter, SendEventOptions sendOptions) {
        int tryCall = 0;
        // A copy is walked, so a handler may subscribe during the send; it is called from the next send.
        foreach (var subscriber in subscribers.ToArray()) {
            if (!subscriber.Removed && !subscriber.Handler.IsAsync && subscriber.Handler.CanCall<VoidType, P>()) {
                subscriber.Handler.Caller.DynamicInvoke(new object[] { parameter });
                tryCall++;
            }
        }
        if (tryCall == 0) {
            NotifyNoHandlers<VoidType, P>(eventName, sendOptions);
        }
    }

    // обарботка обработчиков
    private R ProcessHandlers<R, P>(string eventName, List<SubscriberEntry> subscribers, ref P parameter, SendEventOptions sendOptions) {
        bool handled = false;
        R result = default(R);
        // The first match, which has the highest priority, gives the result. A second match only
        // logs a warning and is not called, so with priorities 5 and 1 both matching int, the
        // handler with priority 1 never runs.
        foreach (var subscriber in subscribers.ToArray()) {
            if (!subscriber.Removed && !subscriber.Handler.IsAsync && subscriber.Handler.CanCall<R, P>()) {
                if (!handled) {
                    result = (R)subscriber.Handler.Caller.DynamicInvoke(new object[] { parameter });
                    handled = true;
                } else {
                    Logs.LogW("More than one handler return result for [{0} {1} (param:{2})] event", typeof(R), eventName, typeof(P));
                    break;
                }
            }
        }
        if (!handled) {
            NotifyNoHandlers<R, P>(eventName, sendOptions);
        }
        return result;
    }

    // если событии не найдены обработчики - если есть об этом соотв. флаг в опции
    private void NotifyNoHandlers<R, P>(string eventName, SendEventOptions sendOptions) {
        // Only this flag decides whether an exception is thrown.
        if ((sendOptions & SendEventOptions.RequireReceiver) != 0) {
            EventNotHandled.Raise<R, P>(eventName);
        }
    }

    // вызывается при выгрузке сцены - сбрасываем все подписки без флага DontUnload
    protected override void OnSceneUnloaded() {
        // Entries are removed at once here, not flagged. Flagged entries that have DontUnload stay
        // until the next Update cleanup.
        foreach (var value in subscribers.Values) {
            value.RemoveAll(entry => {
                return !entry.DontUnload;
            });
        }
    }

    /// <summary>
    /// Scans public and non-public instance methods, including inherited attributes, for
    /// EventHandlerAttribute and subscribes each one found. It returns a SubscribersList holding
    /// them, or null when there are none. Example: a class Book with an unnamed root and a method
    /// Open gets "Book.Open", while a method with EventName "Page.Turn" keeps that name.
    /// </summary>
    public IEventSubscriber InitializeSubscriber(object obj) {
        // получаем тип
        var objType = obj.GetType();
        string eventRoot = string.Empty;
        // проверяем, требуется ли сгенировать корневое имя события для всех обработчиков из атрибута EventHandlerRootAttribute (если он есть).
        var attrs = objType.GetCustomAttributes(typeof(EventHandlerRootAttribute), true);
        if (attrs != null && attrs.Length > 0) {
            eventRoot = (attrs[0] as EventHandlerRootAttribute).Name;
            if (string.IsNullOrEmpty(eventRoot)) {
                eventRoot = objType.Name;
            }
        }
        // формируем список
        SubscribersList list = null;
        // проходим по всем методам
        foreach (var method in objType.GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)) {
            // проверяем атрибуты
            var methodAttrs = method.GetCustomAttributes(typeof(EventHandlerAttribute), true);
            if (methodAttrs == null || methodAttrs.Length <= 0) {
                continue;
            }

            EventHandlerAttribute evHandlerAttr = methodAttrs[0] as EventHandlerAttribute;
            // формируем имя события
            bool customName = !string.IsNullOrEmpty(evHandlerAttr.EventName);
            string eventName = customName ? evHandlerAttr.EventName : method.Name;
            if (!string.IsNullOrEmpty(eventRoot) && !customName) {
                // добавляем корневое имя если требуется и событие не было переименовано
                eventName = string.Format("{0}.{1}", eventRoot, eventName);
            }
            // получаем параметры
            var paramArr = method.GetParameters();

            // At most one parameter is allowed; a method with two throws, after the methods already
            // subscribed for this object are unsubscribed again.
            if (paramArr.Length >= 2 && list != null) {
                (list as IEventSubscriber).Unsubscribe();
            }
            Inv.Ensure(paramArr.Length < 2, "There is to many ({0}) method's [{1}] parameters for Event [{2}]", paramArr.Length, method.Name, eventName);
            
            // получаем тип параметров - VoidType если нету
            var paramType = paramArr != null && paramArr.Length == 1 ? paramArr[0].ParameterType : typeof(VoidType);
            // получаем результат - VoidType если нету
            var resultType = method.ReturnType == typeof(void) ? typeof(VoidType) : method.ReturnType;
            // "оборачиваем" вызов метода - тк это всегда делегат с одним параметром object - нужен интерфейс для работы
            var wrap = new CallWrap(obj, method) { ParameterType = paramType, ResultType = resultType };
            // The declared parameter and result types are what CanCall matches on, so
            // DynamicInvoke hands the matching parameter to wrap.Call as an object.
            var call = new CallDelegate(wrap.Call);
            var hd = new HandlerData {
                ParameterType = paramType,
                ReturnType = resultType,
                Caller = call
            };
            var subscriber = SubscribeAny(eventName, hd);
            
            // The priority is set after SubscribeAny has already sorted the list, which is why the
            // list is sorted again below.
            subscriber.Priority = evHandlerAttr.Priority;
            subscriber.DontUnload(evHandlerAttr.DontUnload);
            
            ResortSubscribersByPriority(eventName);
            if (list == null) {
                list = new SubscribersList();
            }
            list.AddSubscriber(subscriber);
        }        
        return list;
    }

    protected override void OnCreated() {
    }

    private void CleanupRemoved() {
        foreach (var value in subscribers.Values) {
            value.RemoveAll(entry => {
                return entry.Removed;
            });
        }
    }

    /// <summary>
    /// Entries flagged by Unsubscribe leave their lists here, at the next Update.
    /// </summary>
    protected override void Update() {
        if (needRemoveSubscribers) {
            CleanupRemoved();
            needRemoveSubscribers = false;
        }
    }

    public void Awake() {
    }

    public void Start() {
    }

    public void OnSceneLoaded() {
    }

    // делегат для вызова обработчиков
    private delegate object CallDelegate(object p_param);
}
