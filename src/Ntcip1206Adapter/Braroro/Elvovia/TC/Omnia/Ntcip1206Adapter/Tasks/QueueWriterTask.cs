/*
 * Receives batches of measurements as JSON from a message queue, stores them, and sends a reply
 * carrying a success flag. Build sets everything up in one call. When enabled, it creates a
 * consumer on the configured QueueWriter exchange and routing key, plus a producer bound to the
 * Replier exchange, and attaches a Receive handler. When disabled, nothing is subscribed. Each
 * payload is deserialized to a list of MeasurementDto, passed to the realtime measurement
 * repository and then added to the measurement store.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using OmniaServer.DataLayer;
using Braroro.Elvovia.Libs.Data;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.Messaging;
using Braroro.Elvovia.Libs.Sqlite;
using Braroro.Elvovia.Libs.Sqlite.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.MemoryStorage;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.PubSub;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Logic;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Tasks
{
    public class QueueWriterTask : HostedServiceBase, IMessageConsumerBuilder
    {
        private readonly IDependencyResolver dependencyResolver;
        private readonly IRepository<MeasurementDto> measurementsRepository;
        private readonly IMeasurementRepository measurementRepository;
        private readonly IQueueWriterTaskConfig config;

        public QueueWriterTask(IDependencyResolver dependencyResolver, IRepository<MeasurementDto> measurementsRepository, IMeasurementRepository measurementRepository, IQueueWriterTaskConfig config)
        {
            this.dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));
            this.measurementsRepository = measurementsRepository ?? throw new ArgumentNullException(nameof(measurementsRepository));
            this.measurementRepository = measurementRepository ?? throw new ArgumentNullException(nameof(measurementRepository));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }
        public void Build(IMessagingComponentsFactory factory)
        {
            const string logPreamble = "Build() - ";

            Logger.Warn(logPreamble + "Started");

            if (config.Enabled)
            {
                // The consumer subscribes with a single routing key taken from configuration,
                // under the configured root subscription queue.
                IMessageConsumer consumer = factory.CreateConsumer(new MessageConsumerBuilderConfiguration
                {
                    Host = config.QueueWriter.Host,
                    VirtualHost = config.QueueWriter.VirtualHost,
                    Port = config.QueueWriter.Port,
                    Username = config.QueueWriter.Username,
                    Password = config.QueueWriter.Password,
                    Routing = new MessageRouting
                    {
                        Exchange = config.QueueWriter.Routing.Exchange,
                        RoutingKeys = new[] { config.QueueWriter.Routing.RoutingKey },
                        RootSubscriptionQueue = config.QueueWriter.Routing.RootSubscriptionQueue
                    }
                });

                // Replies use the QueueWriter broker connection settings but are published to the
                // Replier exchange, not the exchange the requests came from.
                IMessageProducer producer = factory.CreateProducer(config.QueueWriter.Host, config.QueueWriter.VirtualHost, config.QueueWriter.Username,
                    config.QueueWriter.Password, config.QueueWriter.Port, config.Replier.Routing.Exchange);

                consumer.Receive += (sender, eventArgs) =>
                {
                    const string subLogPreamble = "OnReceive() - ";
                    string jsonPayload = eventArgs.Payload();

                    Logger.Info(subLogPreamble + "Received payload - " + jsonPayload);

                    // The response starts as a success, and only the catch block turns it into a
                    // failure.
                    var response = new RequestResult()
                    {
                        Result = true,
                        Message = ""
                    };

                    try
                    {
                        List<MeasurementDto> objReceived = JsonConvert.DeserializeObject<List<MeasurementDto>>(jsonPayload);

                        // The realtime update happens before the store write. If AddRange then
                        // throws, the realtime values have already been set, yet the reply still
                        // reports failure.
                        measurementRepository.SetRealtimeAll(objReceived);
                        measurementsRepository.AddRange(objReceived);

                        Logger.Info($"{subLogPreamble}Received payload contains {objReceived!.Count} measure items");

                        return true;
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"{subLogPreamble}Error on request: {e.Message}", e);
                        // The whole exception text, stack trace included, is sent back to the
                        // requester, not just its message.
                        response.Message = e + "\r\n";
                        response.Result = false;
                        return false;
                    }
                    finally
                    {
                        // A reply goes out for every message, whether it succeeded or failed, and
                        // is addressed with the incoming message's context.
                        producer.Send(new MessageData(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response))), eventArgs.Context);
                    }
                };

                Logger.Warn(logPreamble + "QueueWriter: Dequeuing enabled");
            }
            else
            {
                Logger.Warn(logPreamble + "QueueWriter: Dequeuing disabled by configuration");
            }

            Logger.Warn(logPreamble + "Completed");
        }

    }
}
