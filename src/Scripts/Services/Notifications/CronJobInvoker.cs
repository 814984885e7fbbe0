public class CronJobInvoker
{
}
