// Part of the PeldeVik.WebServices stand-in: the hand-held scan rules. A scan action names an item
// (a tag) and a target (a location, sales order or its line, transfer order shipment or receipt);
// the rules work out the action from the target and the user's permissions, ask for what they need
// through information requests, apply the action to the data and offer the transactions that undo it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace PeldeVik.WebServices.StandIn
{
    public enum ItemAction { Unknown, Move, Dump, Ship, TransferReceive, TransferShip, StartShipping, BinPack, StartUnShip, UnShip, ReceiveBin }

    public enum TargetType
    {
        Unknown, Load, Run, Location, PackingLine, SalesOrder, SalesOrderProductLine, TransferOrderShipment, TransferOrderReceipt,
        TransferOrderProductLineShipment, TransferOrderProductLineReceipt, Tag, MasterContainer, HybridTag, PurchaseOrder,
        PurchaseOrderReceipt, Product, SupplierReceipt
    }

    public enum TxnAction { UndoMove, UnDump, AdjustAmount, UnShip, UnReceive, UnReceiveBin }

    public class Option
    {
        public string DisplayText { get; set; }
        public string Key { get; set; }
        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }

    public class InformationRequest
    {
        public List<Option> Options { get; set; }
        public Option Selection { get; set; }
        public string Tag { get; set; }
        public string Title { get; set; }
        public string ResultText { get; set; }
    }

    public class ProcessedTarget
    {
        public string Id { get; set; }
        public TargetType TargetType { get; set; }
    }

    public class ScanAction
    {
        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        public List<InformationRequest> InformationRequests { get; set; } = new List<InformationRequest>();
        public List<ProcessedTarget> ProcessedTargets { get; set; } = new List<ProcessedTarget>();
        public DateTimeOffset Timestamp { get; set; }
        public TxnAction[] TxnOptions { get; set; } = Array.Empty<TxnAction>();
        public string CompanyId { get; set; }
        public string SOShipStationId { get; set; }
        public string ErrorText { get; set; }
        public bool IsError { get; set; }
        public ItemAction ItemAction { get; set; }
        public string ItemScan { get; set; }
        public bool RequestCompleted { get; set; }
        public string Target { get; set; }
        public TargetType TargetType { get; set; }
        public decimal? PercentFull { get; set; }
    }

    public class TxnActionContext
    {
        public ScanAction ScanAction { get; set; }
        public TxnAction TxnAction { get; set; }
        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();
        public bool IsError { get; set; }
        public string ErrorText { get; set; }
    }

    public class Location
    {
        public string Id { get; set; }
        public string Company { get; set; }
        public string Name { get; set; }
    }

    public class Product
    {
        public string Code { get; set; }
        public string Sku { get; set; }
        public string Name { get; set; }
    }

    public class Tag
    {
        public const string InStock = "InStock", Dumped = "Dumped", Shipped = "Shipped", InTransit = "InTransit";
        public string Id { get; set; }
        public string Company { get; set; }
        public string Product { get; set; }
        public decimal Quantity { get; set; }
        public string Location { get; set; }
        public string Status { get; set; } = InStock;
        public string SalesOrderLine { get; set; }
        public string TransferOrder { get; set; }
        public string HybridTagId { get; set; }
        public long SsccSerial { get; set; }
    }

    public class SalesOrderLine
    {
        public string Id { get; set; }
        public int LineNumber { get; set; }
        public string Product { get; set; }
        public decimal OrderedQty { get; set; }
        public decimal ShippedQty { get; set; }
    }

    public class SalesOrder
    {
        public string Id { get; set; }
        public string Company { get; set; }
        public string ShipStation { get; set; }
        public string ShipToId { get; set; }
        public string ReceiverName { get; set; }
        public List<SalesOrderLine> Lines { get; set; } = new List<SalesOrderLine>();
    }

    public class TransferOrder
    {
        public string Id { get; set; }
        public string ReceiptId { get; set; }
        public string Company { get; set; }
        public string ReceiveLocation { get; set; }
    }

    public class SupplierReceipt
    {
        public string Id { get; set; }
        public string Number { get; set; }
    }

    public class PurchaseOrder
    {
        public string Id { get; set; }
        public string Company { get; set; }
        public string Supplier { get; set; }
        public List<SupplierReceipt> Receipts { get; set; } = new List<SupplierReceipt>();
    }

    public class Bin
    {
        public const string Empty = "Empty", Received = "Received", Packed = "Packed";
        public string Id { get; set; }
        public string Company { get; set; }
        public string Status { get; set; } = Empty;
        public string Receipt { get; set; }
        public decimal? PercentFull { get; set; }
        public string Run { get; set; }
        public string Product { get; set; }
        public decimal Quantity { get; set; }
        public decimal Weight { get; set; }
    }

    public class RunProduct
    {
        public string Code { get; set; }
        public decimal NetWeight { get; set; }
        public decimal PackageWeight { get; set; }
    }

    public class Run
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public decimal DefaultQuantity { get; set; }
        public List<RunProduct> Products { get; set; } = new List<RunProduct>();
    }

    public class PackingLine
    {
        public string Id { get; set; }
        public string Company { get; set; }
        public List<Run> Runs { get; set; } = new List<Run>();
    }

    public static class ScanRules
    {
        private static readonly JsonSerializerOptions _json = new JsonSerializerOptions();

        private static ScanAction Refuse(ScanAction action, string text)
        {
            action.IsError = true;
            action.ErrorText = text;
            return action;
        }

        private static string Selected(ScanAction action, string tag) =>
            action.InformationRequests.FirstOrDefault(x => x.Tag == tag)?.Selection?.Key;

        /// <summary>The open line of a sales order (or the line itself) that the tag's product ships against.</summary>
        private static (SalesOrder Order, SalesOrderLine Line) FindLine(Data data, string company, string target, string product)
        {
            foreach (var order in data.SalesOrders.Where(o => o.Company == company))
            {
                if (order.Id == target)
                    return (order, order.Lines.FirstOrDefault(l => l.Product == product && l.OrderedQty > l.ShippedQty));
                if (order.Lines.FirstOrDefault(l => l.Id == target) is SalesOrderLine line)
                    return (order, line);
            }
            return (null, null);
        }

        /// <summary>The line as the app's ShipToProductLine reads it.</summary>
        public static string LineJson(SalesOrder order, SalesOrderLine line, Data data) => JsonSerializer.Serialize(new
        {
            line.Id,
            order.ShipToId,
            line.LineNumber,
            line.OrderedQty,
            ParentProcessNumber = order.Id,
            ProductCode = line.Product,
            ProductLineType = TargetType.SalesOrderProductLine,
            order.ReceiverName,
            RemainingQty = line.OrderedQty - line.ShippedQty,
            SKU = data.Products.FirstOrDefault(p => p.Code == line.Product)?.Sku,
            HasBeenShipped = line.ShippedQty > 0
        }, _json);

        public static ScanAction Process(Data data, UserRecord user, ScanAction action)
        {
            action.IsError = false;
            action.ErrorText = null;
            var company = data.Companies.First(c => c.Id == action.CompanyId);
            if (action.ItemAction == ItemAction.ReceiveBin || action.ItemAction == ItemAction.BinPack)
                return !user.Permissions.Contains(action.ItemAction.ToString()) ? Refuse(action, $"You are not allowed to {action.ItemAction}")
                    : action.ItemAction == ItemAction.ReceiveBin ? ReceiveBin(data, action) : BinPack(data, action);
            var tag = data.Tags.FirstOrDefault(t => t.Company == company.Id && string.Equals(t.Id, action.ItemScan, StringComparison.OrdinalIgnoreCase));
            if (tag == null)
                return Refuse(action, $"Unknown barcode {action.ItemScan}");

            var (order, line) = FindLine(data, company.Id, action.Target, tag.Product);
            var transfer = data.TransferOrders.FirstOrDefault(t => t.Company == company.Id && (t.Id == action.Target || t.ReceiptId == action.Target));
            ItemAction[] offered;
            if (data.Locations.Any(l => l.Company == company.Id && l.Id == action.Target))
                (action.TargetType, offered) = (TargetType.Location, new[] { ItemAction.Move, ItemAction.Dump });
            else if (order != null)
                (action.TargetType, offered) = (order.Id == action.Target ? TargetType.SalesOrder : TargetType.SalesOrderProductLine,
                    new[] { action.ItemAction == ItemAction.StartUnShip ? ItemAction.UnShip : ItemAction.Ship });
            else if (transfer != null)
                (action.TargetType, offered) = transfer.Id == action.Target
                    ? (TargetType.TransferOrderShipment, new[] { ItemAction.TransferShip })
                    : (TargetType.TransferOrderReceipt, new[] { ItemAction.TransferReceive });
            else
                return Refuse(action, $"Unknown target {action.Target}");

            var allowed = offered.Where(a => user.Permissions.Contains(a.ToString())).ToList();
            if (allowed.Count == 0)
                return Refuse(action, $"You are not allowed to {offered[0]} to {action.Target}");

            var chosen = action.ItemAction == ItemAction.StartShipping ? ItemAction.Ship : action.ItemAction == ItemAction.StartUnShip ? ItemAction.UnShip : action.ItemAction;
            if (chosen == ItemAction.Unknown && allowed.Count == 1)
                chosen = allowed[0];
            if (chosen == ItemAction.Unknown && Enum.TryParse(Selected(action, "ItemAction"), out ItemAction selection))
                chosen = selection;
            if (chosen == ItemAction.Unknown)
            {
                Request(action, "ItemAction", "Choose an action", allowed.Select(a => new Option { DisplayText = a.ToString(), Key = a.ToString() }));
                return action;
            }
            if (!allowed.Contains(chosen))
                return Refuse(action, $"You are not allowed to {chosen} to {action.Target}");
            var expected = chosen == ItemAction.TransferReceive ? Tag.InTransit : chosen == ItemAction.UnShip ? Tag.Shipped : Tag.InStock;
            if (tag.Status != expected)
                return Refuse(action, $"{tag.Id} is {tag.Status}");

            var result = new InformationRequest { Tag = "Result" };
            TxnAction undo;
            switch (chosen)
            {
                case ItemAction.Move:
                    if (tag.Location == action.Target)
                        return Refuse(action, $"{tag.Id} is already at {action.Target}");
                    action.Data["OriginalLocation"] = tag.Location;
                    action.Data["Location"] = tag.Location = action.Target;
                    (result.Title, result.Selection) = ("From", new Option { DisplayText = action.Data["OriginalLocation"] });
                    undo = TxnAction.UndoMove;
                    break;
                case ItemAction.Dump:
                    if (tag.Quantity > 0 && Selected(action, "PromptBinDump") != "Dump")
                    {
                        Request(action, "PromptBinDump", $"{tag.Id} still holds {tag.Quantity.ToString(CultureInfo.InvariantCulture)} of {tag.Product}",
                            new[] { new Option { DisplayText = "Dump", Key = "Dump" }, new Option { DisplayText = "Cancel", Key = "Cancel" } });
                        return action;
                    }
                    action.Data["UnDumpData"] = $"{tag.Quantity.ToString(CultureInfo.InvariantCulture)}|{tag.Location}";
                    (result.Title, result.Selection) = ("Dumped Qty", new Option { DisplayText = tag.Quantity.ToString(CultureInfo.InvariantCulture) });
                    (tag.Quantity, tag.Status, tag.Location) = (0, Tag.Dumped, action.Target);
                    undo = TxnAction.UnDump;
                    break;
                case ItemAction.Ship:
                    if (line == null || line.OrderedQty <= line.ShippedQty)
                        return Refuse(action, $"{order.Id} has no open line for {tag.Product}");
                    if (line.Product != tag.Product)
                        return Refuse(action, $"Line {line.LineNumber} of {order.Id} is for {line.Product}, not {tag.Product}");
                    if (order.ShipStation != action.SOShipStationId)
                        return Refuse(action, $"{order.Id} does not ship from this SO ship station");
                    if (tag.Quantity > line.OrderedQty - line.ShippedQty)
                        return Refuse(action, $"{tag.Id} holds {tag.Quantity.ToString(CultureInfo.InvariantCulture)}, more than line {line.LineNumber} of {order.Id} still needs");
                    line.ShippedQty += tag.Quantity;
                    (tag.Status, tag.SalesOrderLine, tag.HybridTagId, tag.SsccSerial) = (Tag.Shipped, line.Id, Guid.NewGuid().ToString(), ++company.LastSsccSerial);
                    action.Data["Quantity"] = tag.Quantity.ToString(CultureInfo.InvariantCulture);
                    action.Data["UnShipData"] = line.Id;
                    action.Data[$"SOProductLine-{action.Target}"] = LineJson(order, line, data);
                    action.Data["Print HybridTag from Handheld"] = company.PrintLabelsFromHandheld ? "true" : "false";
                    action.Data["Print HybridTag"] = "HybridTagId: " + tag.HybridTagId;
                    (result.Title, result.Selection) = ("Shipped Qty", new Option { DisplayText = action.Data["Quantity"] });
                    undo = TxnAction.UnShip;
                    break;
                case ItemAction.UnShip:
                    if (tag.SalesOrderLine != line?.Id)
                        return Refuse(action, $"{tag.Id} was not shipped on {action.Target}");
                    line.ShippedQty -= tag.Quantity;
                    (tag.Status, tag.SalesOrderLine, tag.HybridTagId) = (Tag.InStock, null, null);
                    action.Data["Quantity"] = tag.Quantity.ToString(CultureInfo.InvariantCulture);
                    action.Data[$"SOProductLine-{action.Target}"] = LineJson(order, line, data);
                    (result.Title, result.Selection) = ("Unshipped Qty", new Option { DisplayText = action.Data["Quantity"] });
                    undo = TxnAction.AdjustAmount;
                    break;
                case ItemAction.TransferShip:
                    action.Data["OriginalLocation"] = tag.Location;
                    (tag.Status, tag.TransferOrder, tag.Location) = (Tag.InTransit, transfer.Id, null);
                    (result.Title, result.Selection) = ("From", new Option { DisplayText = action.Data["OriginalLocation"] });
                    undo = TxnAction.UnShip;
                    break;
                case ItemAction.TransferReceive:
                    if (tag.TransferOrder != transfer.Id)
                        return Refuse(action, $"{tag.Id} is not on {transfer.Id}");
                    (tag.Status, tag.Location) = (Tag.InStock, transfer.ReceiveLocation);
                    (result.Title, result.Selection) = ("Received At", new Option { DisplayText = tag.Location });
                    undo = TxnAction.UnReceive;
                    break;
                default:
                    return Refuse(action, $"{chosen} is not done from Item Action");
            }
            action.InformationRequests.Add(result);
            return Complete(action, chosen, tag.Id, undo);
        }

        private static ScanAction Complete(ScanAction action, ItemAction done, string id, TxnAction undo)
        {
            action.ItemAction = done;
            action.RequestCompleted = true;
            action.Timestamp = DateTimeOffset.Now;
            action.ProcessedTargets = new List<ProcessedTarget> { new ProcessedTarget { Id = id, TargetType = TargetType.Tag } };
            action.TxnOptions = new[] { undo };
            return action;
        }

        private static InformationRequest Request(ScanAction action, string tag, string title, IEnumerable<Option> options = null)
        {
            var request = action.InformationRequests.FirstOrDefault(x => x.Tag == tag);
            if (request == null)
                action.InformationRequests.Add(request = new InformationRequest { Tag = tag, Title = title, Options = options?.ToList() ?? new List<Option>() });
            return request;
        }

        /// <summary>A purchase order is scanned first, its supplier receipt chosen, then each bin scanned is received on that receipt.</summary>
        private static ScanAction ReceiveBin(Data data, ScanAction action)
        {
            var order = data.PurchaseOrders.FirstOrDefault(o => o.Company == action.CompanyId && o.Id == action.Target);
            if (order == null)
                return Refuse(action, $"Unknown purchase order {action.Target}");
            action.TargetType = TargetType.PurchaseOrder;
            var receiptRequest = Request(action, "SupplierReceipt", "Supplier Receipt", order.Receipts.Select(r => new Option { DisplayText = r.Number, Key = r.Id }));
            Request(action, "Bin", "Bin");
            if (string.IsNullOrEmpty(action.ItemScan) || receiptRequest.Selection == null)
                return action;
            var receipt = order.Receipts.FirstOrDefault(r => r.Id == receiptRequest.Selection.Key);
            var bin = data.Bins.FirstOrDefault(b => b.Company == action.CompanyId && b.Id == action.ItemScan);
            if (receipt == null)
                return Refuse(action, $"{receiptRequest.Selection.Key} is not a receipt of {order.Id}");
            if (bin == null)
                return Refuse(action, $"Unknown bin {action.ItemScan}");
            if (bin.Status != Bin.Empty)
                return Refuse(action, $"{bin.Id} is {bin.Status}");
            (bin.Status, bin.Receipt, bin.PercentFull) = (Bin.Received, receipt.Id, action.PercentFull);
            receiptRequest.ResultText = receipt.Number;
            action.Data["UnReceiveBin"] = bin.Id;
            action.Data["BinTag"] = bin.Id;
            return Complete(action, ItemAction.ReceiveBin, bin.Id, TxnAction.UnReceiveBin);
        }

        /// <summary>A packing line (or one of its runs) is scanned first, the run and product chosen, then each bin scanned is packed with the entered quantity and weight.</summary>
        private static ScanAction BinPack(Data data, ScanAction action)
        {
            var line = data.PackingLines.FirstOrDefault(l => l.Company == action.CompanyId && (l.Id == action.Target || l.Runs.Any(r => r.Id == action.Target)));
            if (line == null)
                return Refuse(action, $"Unknown packing line or run {action.Target}");
            var runs = line.Id == action.Target ? line.Runs : line.Runs.Where(r => r.Id == action.Target).ToList();
            action.TargetType = line.Id == action.Target ? TargetType.PackingLine : TargetType.Run;
            var runRequest = Request(action, "Run", "Run", runs.Select(r => new Option { DisplayText = r.Name, Key = r.Id }));
            var productRequest = Request(action, "Product", "Product", runs.SelectMany(r => r.Products).GroupBy(p => p.Code).Select(g => g.First()).Select(p => new Option
            {
                DisplayText = p.Code,
                Key = p.Code,
                Data = new Dictionary<string, string>
                {
                    ["NetWeight"] = p.NetWeight.ToString(CultureInfo.InvariantCulture),
                    ["PackageWeight"] = p.PackageWeight.ToString(CultureInfo.InvariantCulture),
                    ["EnteredWeight"] = ((p.NetWeight + p.PackageWeight) * runs[0].DefaultQuantity).ToString(CultureInfo.InvariantCulture)
                }
            }));
            Request(action, "Bin", "Bin");
            Request(action, "TagWeightPrompt", "Quantity and Weight");
            if (!action.Data.ContainsKey("Quantity"))
                action.Data["Quantity"] = runs[0].DefaultQuantity.ToString(CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(action.ItemScan) || runRequest.Selection == null || productRequest.Selection == null)
                return action;

            var run = runs.FirstOrDefault(r => r.Id == runRequest.Selection.Key);
            var bin = data.Bins.FirstOrDefault(b => b.Company == action.CompanyId && b.Id == action.ItemScan);
            if (run == null)
                return Refuse(action, $"{runRequest.Selection.Key} is not a run of {line.Id}");
            if (run.Products.All(p => p.Code != productRequest.Selection.Key))
                return Refuse(action, $"{productRequest.Selection.Key} is not packed on {run.Name}");
            if (bin == null)
                return Refuse(action, $"Unknown bin {action.ItemScan}");
            if (bin.Status != Bin.Empty)
                return Refuse(action, $"{bin.Id} is {bin.Status}");
            if (!decimal.TryParse(action.Data["Quantity"], NumberStyles.Number, CultureInfo.InvariantCulture, out var quantity) || quantity <= 0
                || !action.Data.TryGetValue("EnteredWeight", out var entered) || !decimal.TryParse(entered, NumberStyles.Number, CultureInfo.InvariantCulture, out var weight) || weight < 0)
                return Refuse(action, "Enter a quantity above 0 and a weight of 0 or more");
            (bin.Status, bin.Run, bin.Product, bin.Quantity, bin.Weight) = (Bin.Packed, run.Id, productRequest.Selection.Key, quantity, weight);
            action.Data["BinTag"] = bin.Id;
            action.InformationRequests.Add(new InformationRequest { Tag = "Result", Title = "Packed Qty", Selection = new Option { DisplayText = action.Data["Quantity"] } });
            return Complete(action, ItemAction.BinPack, bin.Id, TxnAction.AdjustAmount);
        }

        /// <summary>The sales order's lines, each as the app's ShipToProductLine, keyed by line id.</summary>
        public static ScanAction ProductLines(Data data, ScanAction action)
        {
            var order = data.SalesOrders.FirstOrDefault(o => o.Company == action.CompanyId && o.Id == action.Target);
            if (order == null)
                return Refuse(action, $"Unknown sales order {action.Target}");
            if (order.ShipStation != action.SOShipStationId)
                return Refuse(action, $"{order.Id} does not ship from this SO ship station");
            action.TargetType = TargetType.SalesOrder;
            action.Data = order.Lines.ToDictionary(l => l.Id, l => LineJson(order, l, data));
            action.RequestCompleted = true;
            return action;
        }

        /// <summary>Undoes a processed action, when its tag still stands as the action left it.</summary>
        public static TxnActionContext Undo(Data data, TxnActionContext context)
        {
            var action = context.ScanAction;
            var id = action?.ProcessedTargets.FirstOrDefault()?.Id;
            var tag = data.Tags.FirstOrDefault(t => t.Company == action?.CompanyId && t.Id == id);
            var bin = data.Bins.FirstOrDefault(b => b.Company == action?.CompanyId && b.Id == id);
            string refusal = null;
            if ((tag == null && bin == null) || action.TxnOptions?.Contains(context.TxnAction) != true)
                refusal = $"{context.TxnAction} is not offered for this action";
            else if (context.TxnAction == TxnAction.AdjustAmount)
            {
                if (!context.Parameters.TryGetValue("EnteredAmount", out var entered) || !decimal.TryParse(entered, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) || amount < 0)
                    refusal = "Entered amount was not valid";
                else if (bin != null)
                    bin.Quantity = amount;
                else
                    tag.Quantity = amount;
            }
            else if (context.TxnAction == TxnAction.UnReceiveBin && bin?.Status == Bin.Received)
                (bin.Status, bin.Receipt, bin.PercentFull) = (Bin.Empty, null, null);
            else if (tag == null)
                refusal = $"{bin.Id} has changed since; it cannot be undone";
            else if (context.TxnAction == TxnAction.UndoMove && tag.Location == action.Data["Location"] && tag.Status == Tag.InStock)
                tag.Location = action.Data["OriginalLocation"];
            else if (context.TxnAction == TxnAction.UnDump && tag.Status == Tag.Dumped)
            {
                var undump = action.Data["UnDumpData"].Split('|');
                (tag.Quantity, tag.Location, tag.Status) = (decimal.Parse(undump[0], CultureInfo.InvariantCulture), undump[1], Tag.InStock);
            }
            else if (context.TxnAction == TxnAction.UnShip && action.ItemAction == ItemAction.Ship && tag.Status == Tag.Shipped && tag.SalesOrderLine == action.Data["UnShipData"])
            {
                data.SalesOrders.SelectMany(o => o.Lines).First(l => l.Id == tag.SalesOrderLine).ShippedQty -= tag.Quantity;
                (tag.Status, tag.SalesOrderLine, tag.HybridTagId) = (Tag.InStock, null, null);
            }
            else if (context.TxnAction == TxnAction.UnShip && action.ItemAction == ItemAction.TransferShip && tag.Status == Tag.InTransit)
                (tag.Status, tag.TransferOrder, tag.Location) = (Tag.InStock, null, action.Data["OriginalLocation"]);
            else if (context.TxnAction == TxnAction.UnReceive && tag.Status == Tag.InStock && tag.TransferOrder != null)
                (tag.Status, tag.Location) = (Tag.InTransit, null);
            else
                refusal = $"{tag.Id} has changed since; it cannot be undone";
            context.IsError = refusal != null;
            context.ErrorText = refusal;
            return context;
        }

        /// <summary>What the server knows of a tag, a location's tags or a sales order's lines.</summary>
        public static List<object> Detail(Data data, string company, string targetId)
        {
            object Of(string id, params (string Key, object Value)[] details) =>
                new { TargetId = id, Details = details.Select(d => new { d.Key, Value = Convert.ToString(d.Value, CultureInfo.InvariantCulture) }).ToList() };
            object OfTag(Tag t) => Of(t.Id, ("Product", t.Product), ("Quantity", t.Quantity), ("Location", t.Location), ("Status", t.Status));

            var tags = data.Tags.Where(t => t.Company == company).ToList();
            if (tags.FirstOrDefault(t => string.Equals(t.Id, targetId, StringComparison.OrdinalIgnoreCase)) is Tag tag)
                return new List<object> { OfTag(tag) };
            if (data.Locations.Any(l => l.Company == company && l.Id == targetId))
                return tags.Where(t => t.Location == targetId).Select(OfTag).ToList();
            if (data.SalesOrders.FirstOrDefault(o => o.Company == company && o.Id == targetId) is SalesOrder order)
                return order.Lines.Select(l => Of(l.Id, ("Line", l.LineNumber), ("Product", l.Product), ("Ordered", l.OrderedQty), ("Remaining", l.OrderedQty - l.ShippedQty))).ToList();
            return null;
        }

        /// <summary>The GS1 SSCC of a shipped tag: extension digit 0, the company prefix, the serial, and the mod-10 check digit.</summary>
        public static string Sscc(Company company, Tag tag)
        {
            var body = "0" + company.SsccPrefix + tag.SsccSerial.ToString(CultureInfo.InvariantCulture).PadLeft(16 - company.SsccPrefix.Length, '0');
            var sum = body.Reverse().Select((c, i) => (c - '0') * (i % 2 == 0 ? 3 : 1)).Sum();
            return body + ((10 - sum % 10) % 10).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>A one-page PDF holding the shipment label's lines as text.</summary>
        public static byte[] LabelPdf(IEnumerable<string> lines)
        {
            string Escape(string s) => s.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var text = "BT /F1 12 Tf 20 380 Td 16 TL " + string.Join(" ", lines.Select(l => $"({Escape(l)}) '")) + " ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 288 432] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
