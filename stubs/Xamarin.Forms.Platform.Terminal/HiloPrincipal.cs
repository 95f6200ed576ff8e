// Stands in for the phone's Xamarin.Forms platform and screen: the phone's main (UI) thread, a
// message loop with its own SynchronizationContext, and the means to tell when the app is idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Terminal
{
    /// <summary>
    /// The main thread. Every work item runs inside a task of <see cref="Planificador"/>, so that
    /// <c>new Task(...).Start()</c> from app code goes to the thread pool under a
    /// <see cref="ContextoFondo"/> that counts its async void work and catches its exceptions.
    /// </summary>
    sealed class HiloPrincipal : SynchronizationContext
    {
        static volatile HiloPrincipal _actual;

        readonly Queue<(SendOrPostCallback Accion, object Estado)> _cola = new Queue<(SendOrPostCallback, object)>();
        readonly Thread _hilo;
        readonly Action<Exception> _alFallar;
        readonly Action _alVaciar;
        readonly Planificador _planificador;
        int _operaciones;
        long _envios;
        bool _ejecutando;
        bool _detenido;

        public HiloPrincipal(Action<Exception> alFallar, Action alVaciar)
        {
            _alFallar = alFallar;
            _alVaciar = alVaciar;
            Fondo = new ContextoFondo(alFallar);
            _planificador = new Planificador(Fondo);
            _hilo = new Thread(Bucle) { IsBackground = true, Name = "Hilo principal" };
            _actual = this;
            _hilo.Start();
        }

        /// <summary>The running main thread, or null.</summary>
        public static HiloPrincipal Actual => _actual;

        public ContextoFondo Fondo { get; }

        public bool EsEsteHilo => Thread.CurrentThread == _hilo;

        /// <summary>True once the loop has stopped; posts are dropped then.</summary>
        public bool Detenido
        {
            get
            {
                lock (_cola)
                {
                    return _detenido;
                }
            }
        }

        /// <summary>
        /// Unlike the base SynchronizationContext, which hands the callback to the thread pool,
        /// Post here queues it for this loop's own thread; once Detener has run, the callback is
        /// dropped without an error.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => Encolar(d, state);

        bool Encolar(SendOrPostCallback d, object state)
        {
            lock (_cola)
            {
                if (_detenido)
                {
                    return false;
                }
                _cola.Enqueue((d, state));
                _envios++;
                Monitor.Pulse(_cola);
                return true;
            }
        }

        /// <summary>
        /// Unlike the base class, which runs the callback at once on the calling thread, Send from
        /// any other thread waits with no time limit for the main thread to run it. An exception
        /// thrown by the callback comes back wrapped in an InvalidOperationException, and Send
        /// throws one as well if the loop has already stopped.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (EsEsteHilo)
            {
                d(state);
            }
            else
            {
                Invocar<object>(() =>
                {
                    d(state);
                    return null;
                }, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// The base class returns a new plain SynchronizationContext here; this gives back the same
        /// instance, so a captured copy still posts to this loop.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref _operaciones);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operaciones);

        /// <summary>Runs a function on the main thread and waits for its result.</summary>
        public T Invocar<T>(Func<T> funcion, TimeSpan espera)
        {
            if (EsEsteHilo)
            {
                return funcion();
            }
            T resultado = default;
            Exception error = null;
            using (var hecho = new ManualResetEventSlim())
            {
                bool encolado = Encolar(_ =>
                {
                    try
                    {
                        resultado = funcion();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    hecho.Set();
                }, null);
                if (!encolado)
                {
                    throw new InvalidOperationException("El hilo principal ya se detuvo.");
                }
                if (!hecho.Wait(espera))
                {
                    throw new TimeoutException("El hilo principal no respondió.");
                }
            }
            if (error != null)
            {
                throw new InvalidOperationException(error.Message, error);
            }
            return resultado;
        }

        /// <summary>Stops the loop after the item it is running; later posts are dropped.</summary>
        public void Detener()
        {
            lock (_cola)
            {
                _detenido = true;
                _cola.Clear();
                Monitor.Pulse(_cola);
            }
            if (!EsEsteHilo)
            {
                _hilo.Join(TimeSpan.FromSeconds(10));
            }
            if (_actual == this)
            {
                _actual = null;
            }
        }

        /// <summary>
        /// Waits until the app is idle: no queued or running main-thread work, no outstanding
        /// async void operation (unless the app waits on an alert), no background task or post,
        /// and then no new post nor queued thread-pool work for 100 ms (or 2 s of the rest being
        /// idle). False on timeout.
        /// </summary>
        public bool EsperarInactivo(TimeSpan maximo, Func<bool> esperaAlerta)
        {
            if (EsEsteHilo)
            {
                throw new InvalidOperationException("No se puede esperar al hilo principal desde él mismo.");
            }
            var reloj = Stopwatch.StartNew();
            TimeSpan? inactivoDesde = null;
            TimeSpan? quietoDesde = null;
            long envios = -1;
            while (reloj.Elapsed < maximo)
            {
                long e = Interlocked.Read(ref _envios) + Fondo.Envios;
                if (Ocupado(esperaAlerta()))
                {
                    inactivoDesde = null;
                    quietoDesde = null;
                }
                else
                {
                    inactivoDesde ??= reloj.Elapsed;
                    bool quieto = e == envios && ThreadPool.PendingWorkItemCount == 0;
                    quietoDesde = quieto ? quietoDesde ?? reloj.Elapsed : null;
                    if (reloj.Elapsed - quietoDesde >= TimeSpan.FromMilliseconds(100)
                        || reloj.Elapsed - inactivoDesde >= TimeSpan.FromSeconds(2))
                    {
                        return true;
                    }
                }
                envios = e;
                Thread.Sleep(10);
            }
            return false;
        }

        bool Ocupado(bool esperaAlerta)
        {
            lock (_cola)
            {
                if (_detenido)
                {
                    return false;
                }
                if (_cola.Count > 0 || _ejecutando)
                {
                    return true;
                }
            }
            if (!esperaAlerta && Volatile.Read(ref _operaciones) > 0)
            {
                return true;
            }
            return _planificador.Pendientes > 0 || Fondo.Ocupado;
        }

        void Bucle()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (SendOrPostCallback Accion, object Estado) item;
                lock (_cola)
                {
                    while (_cola.Count == 0 && !_detenido)
                    {
                        Monitor.Wait(_cola);
                    }
                    if (_detenido)
                    {
                        return;
                    }
                    item = _cola.Dequeue();
                    _ejecutando = true;
                }
                Correr(() => item.Accion(item.Estado));
                bool vacia;
                lock (_cola)
                {
                    vacia = _cola.Count == 0 && !_detenido;
                }
                if (vacia)
                {
                    Correr(_alVaciar);
                }
                lock (_cola)
                {
                    _ejecutando = false;
                }
            }
        }

        void Correr(Action accion)
        {
            var tarea = new Task(accion, TaskCreationOptions.DenyChildAttach);
            tarea.RunSynchronously(_planificador);
            if (tarea.IsFaulted)
            {
                _alFallar(tarea.Exception.InnerException);
            }
        }
    }

    /// <summary>Runs app-started tasks on the thread pool under <see cref="ContextoFondo"/>.</summary>
    sealed class Planificador : TaskScheduler
    {
        readonly ContextoFondo _fondo;
        int _pendientes;

        public Planificador(ContextoFondo fondo)
        {
            _fondo = fondo;
        }

        public int Pendientes => Volatile.Read(ref _pendientes);

        protected override void QueueTask(Task task)
        {
            Interlocked.Increment(ref _pendientes);
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                var previo = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(_fondo);
                try
                {
                    TryExecuteTask(task);
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(previo);
                    Interlocked.Decrement(ref _pendientes);
                }
            }, null);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return !taskWasPreviouslyQueued && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks() => null;
    }

    /// <summary>
    /// The context of background work the app started: continuations go to the thread pool as
    /// usual, but async void operations are counted and their exceptions reported, not fatal.
    /// </summary>
    sealed class ContextoFondo : SynchronizationContext
    {
        readonly Action<Exception> _alFallar;
        int _operaciones;
        int _pendientes;
        long _envios;

        public ContextoFondo(Action<Exception> alFallar)
        {
            _alFallar = alFallar;
        }

        public bool Ocupado => Volatile.Read(ref _operaciones) > 0 || Volatile.Read(ref _pendientes) > 0;

        public long Envios => Interlocked.Read(ref _envios);

        /// <summary>
        /// Like the base class, this queues the callback to the thread pool, but it catches any
        /// exception the callback throws and hands it to the failure callback. With the base class,
        /// such an exception goes unhandled on a pool thread and ends the process.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref _pendientes);
            Interlocked.Increment(ref _envios);
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                var previo = Current;
                SetSynchronizationContext(this);
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    _alFallar(e);
                }
                finally
                {
                    SetSynchronizationContext(previo);
                    Interlocked.Decrement(ref _pendientes);
                }
            }, null);
        }

        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref _operaciones);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operaciones);
    }
}
