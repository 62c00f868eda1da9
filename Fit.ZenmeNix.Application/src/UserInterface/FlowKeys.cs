/*
 * Groups the string keys of the application and create-order flows together with the names of
 * their results. The create-order results are mostly string constants, but opening an order also
 * carries an order id.
 */
namespace Fit.ZenmeNix.Application.UserInterface {
    public static class FlowKeys {
        public static class Application {
            public const string Key = "Application";

            public static class Results {
                public const string OperatorMode = "OperatorMode";
                public const string Shutdown = "Shutdown";
            }
        }

        public static class CreateOrder {
            public const string Key = "CreateOrder";

            public static class Results {
                public const string Abort = "Abort";
                public const string Cancel = "Cancel";
                public const string Process = "Process";
                public const string Save = "Save";
                public const string Timeout = "Timeout";
                /// <summary>
                /// Carries the order id for the open-order result, which a plain string constant
                /// cannot hold.
                /// </summary>
                public class OpenOrderResult {
                    public OpenOrderResult(string orderId) {
                        this.OrderId = orderId;
                    }

                    public string OrderId { get; }
                }

                /// <summary>
                /// The result is typed as object, so a reader must test for OpenOrderResult to get
                /// the order id.
                /// </summary>
                public static object OpenOrder(string orderId) => new OpenOrderResult(orderId);
            }
        }
    }
}
