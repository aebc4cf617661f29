// Mono WCF host pieces: a replacement for what Mono 6.8's WCF lacks, not part of the product.
// Mono's WebServiceHostFactory throws NotImplementedException, Mono reads only one wrapped JSON body
// parameter, and it ends the process on a POST body that is not JSON or on a fault it cannot serialise.
// JsonServiceHostFactory (named by IntegrationService.svc) hosts the service with a WebHttpBinding endpoint
// whose request formatter reads every parameter of a wrapped JSON body by name; JsonBodyModule answers
// 400 to a POST body that is not a JSON object, and JsonErrorHandler answers a JSON error.
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Web;
using System.Web.Compilation;
using System.Xml.Linq;

namespace MonoWcf
{
    public class JsonServiceHostFactory : ServiceHostFactory
    {
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            return CreateServiceHost(BuildManager.GetType(constructorString, true), baseAddresses);
        }

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            var host = new WebServiceHost(serviceType, baseAddresses);
            Type contract = serviceType.GetInterfaces().First(i => i.IsDefined(typeof(ServiceContractAttribute), false));
            host.AddServiceEndpoint(contract, new WebHttpBinding(), "").Behaviors.Add(new WrappedJsonBehavior());
            return host;
        }
    }

    public class WrappedJsonBehavior : WebHttpBehavior
    {
        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            return new WrappedJsonFormatter(operationDescription, base.GetReplyDispatchFormatter(operationDescription, endpoint));
        }

        protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Only JsonErrorHandler stays on the channel dispatcher, so every fault becomes a 500
            // reply whose JSON body is the exception message.
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Clear();
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new JsonErrorHandler());
        }
    }

    class WrappedJsonFormatter : IDispatchMessageFormatter
    {
        readonly OperationDescription operation;
        readonly IDispatchMessageFormatter reply;

        public WrappedJsonFormatter(OperationDescription operation, IDispatchMessageFormatter reply)
        {
            this.operation = operation;
            this.reply = reply;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            JToken body = null;
            if (!message.IsEmpty)
            {
                using (var r = message.GetReaderAtBodyContents())
                {
                    body = r.LocalName == "Binary" ? JToken.Parse(System.Text.Encoding.UTF8.GetString(r.ReadElementContentAsBase64())) : ToJson(XElement.Load(r));
                }
            }
            foreach (MessagePartDescription part in operation.Messages[0].Body.Parts)
            {
                JToken value = body is JObject ? body[part.Name] : null;
                // A parameter absent from the body, or given as JSON null, gets its type's default
                // (zero or false for value types, null otherwise); a body that is not a JSON
                // object leaves every parameter at that default.
                parameters[part.Index] = value == null || value.Type == JTokenType.Null
                    ? (part.Type.IsValueType ? Activator.CreateInstance(part.Type) : null)
                    : value.ToObject(part.Type);
            }
        }

        // the XML form of JSON that WCF's JSON reader gives
        static JToken ToJson(XElement e)
        {
            switch ((string)e.Attribute("type"))
            {
                case "object":
                    return new JObject(e.Elements().Select(c => new JProperty((string)c.Attribute("item") ?? c.Name.LocalName, ToJson(c))));
                case "array":
                    return new JArray(e.Elements().Select(ToJson));
                case "number":
                case "boolean":
                    return JToken.Parse(e.Value);
                case "null":
                    return JValue.CreateNull();
                default:
                    return e.Value;
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            return reply.SerializeReply(messageVersion, parameters, result);
        }
    }

    public class JsonErrorHandler : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, null, error.Message, new DataContractJsonSerializer(typeof(string)));
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            var response = new HttpResponseMessageProperty { StatusCode = HttpStatusCode.InternalServerError };
            response.Headers[HttpResponseHeader.ContentType] = "application/json";
            fault.Properties.Add(HttpResponseMessageProperty.Name, response);
        }
    }

    public class JsonBodyModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.BeginRequest += (sender, e) =>
            {
                HttpRequest request = context.Request;
                if (request.HttpMethod != "POST" || !request.Path.Contains(".svc/"))
                {
                    return;
                }
                // The stream is rewound after reading so WCF can read it again; a body that fails
                // to parse or is not a JSON object gets the 400 reply, and the request ends here.
                string text = new StreamReader(request.InputStream).ReadToEnd();
                request.InputStream.Position = 0;
                try
                {
                    if (JToken.Parse(text) is JObject)
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                }
                context.Response.StatusCode = 400;
                context.Response.ContentType = "application/json";
                context.Response.Write("\"The request body must be a JSON object.\"");
                context.CompleteRequest();
            };
        }

        public void Dispose()
        {
        }
    }
}
