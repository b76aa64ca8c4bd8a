using System;
using System.Threading;
using System.Threading.Tasks;

namespace BluetoothManager.Class.Helpers
{
    /// Classe auxiliar para lidar com tarefas que podem não responder dentro de um prazo
    /// <typeparam name="T">Tipo do resultado da tarefa</typeparam>
    public class TaskWithTimeout<T>
    {
        /// <summary>
        /// Completes once; later SetResult or Cancel calls are ignored because both use the Try
        /// variants.
        /// </summary>
        private readonly TaskCompletionSource<T> _tcs;
        private readonly T _defaultValue;
        
        
         /// Inicializa uma nova instância da classe TaskWithTimeout
         /// <param name="defaultValue">Valor padrão para retornar em caso de timeout</param>
        public TaskWithTimeout(T defaultValue = default)
        {
            _tcs = new TaskCompletionSource<T>();
            _defaultValue = defaultValue;
        }
        
        
         /// Aguarda a tarefa completar ou atingir o timeout
         /// <param name="timeoutMilliseconds">Tempo limite em milissegundos</param>
         /// <param name="cancellationToken">Token de cancelamento</param>
         /// <returns>O resultado da tarefa ou o valor padrão em caso de timeout</returns>
        public Task<T> WaitAsync(int timeoutMilliseconds = 30000, CancellationToken cancellationToken = default)
        {
            // Can be awaited more than once; every waiter sees the same result, or the default
            // value on timeout.
            return WaitInternalAsync(timeoutMilliseconds, cancellationToken);
        }
        
        
         // Define o resultado da tarefa
         
        public void SetResult(T result)
        {
            // Only the first of SetResult or Cancel takes effect.
            _tcs.TrySetResult(result);
        }
        
        
         // Cancela a tarefa
         
        public void Cancel()
        {
            // A cancelled result makes WaitAsync return the default value, not throw.
            _tcs.TrySetCanceled();
        }
        
        private async Task<T> WaitInternalAsync(int timeoutMilliseconds, CancellationToken cancellationToken)
        {
            CancellationTokenSource timeoutCts = null;
            CancellationTokenSource linkedCts = null;
            
            try
            {
                // The timeout and the caller's token are linked so that either one ends the wait.
                timeoutCts = new CancellationTokenSource(timeoutMilliseconds);
                linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken);
                
                // Cria uma tarefa de atraso que é cancelada quando o token é cancelado
                var delayTask = Task.Delay(-1, linkedCts.Token);
                
                // Espera qualquer uma das tarefas completar
                var completedTask = await Task.WhenAny(_tcs.Task, delayTask);
                
                // Se a tarefa foi completada
                if (completedTask == _tcs.Task)
                {
                    // Awaiting the completed task throws TaskCanceledException after Cancel, which
                    // the catch turns into the default value.
                    return await _tcs.Task;
                }
                
                // Se chegou aqui, foi timeout
                return _defaultValue;
            }
            catch (TaskCanceledException)
            {
                // Se a tarefa foi cancelada, retorna o valor padrão
                return _defaultValue;
            }
            finally
            {
                // Disposing both sources stops the timer from firing after the wait has ended.
                linkedCts?.Dispose();
                timeoutCts?.Dispose();
            }
        }
    }
}
