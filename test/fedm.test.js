// One test a job of connectFedm.Startup, loaded through edge-js as example/fedm.js loads it, on the FEDM.Core stand-in.
const test = require('node:test');
const assert = require('node:assert');
const path = require('path');
const edge = require('edge-js');

const TAG1 = 'E002240000000001', TAG2 = 'E002240000000002';

// A fresh reader with the given tags in its field: call(name, params) runs fedm(params, true)[name](null, true).
function reader(tags) {
    process.env.FEDM_STUB_TAGS = tags.join(',');
    const fedm = edge.func({
        assemblyFile: path.join(__dirname, '..', 'build', 'connectFedm.dll'),
        typeName: 'connectFedm.Startup',
        methodName: 'Invoke'
    });
    return (name, params) => fedm(params || null, true)[name](null, true);
}

function scanned() {
    const call = reader([TAG1, TAG2]);
    call('connect');
    call('scan');
    return call;
}

function transparent(call, request) {
    return call('transparentCommand', { tagKey: TAG1, mode: 0, rspBitLen: 0, cmdRspDelay: 0, eofPulseDelay: 0, multGrids: 0, reqDataExtWrite: request });
}

test('connect', () => {
    const result = reader([])('connect');
    assert.strictEqual(result.Code, 0);
    assert.strictEqual(result.ReaderName, 'Simulated USB reader');
});

test('disConnect', () => {
    const call = reader([]);
    call('connect');
    assert.strictEqual(call('disConnect').Code, 0);
});

test('scan', () => {
    const call = reader([TAG1, TAG2]);
    call('connect');
    const result = call('scan');
    assert.strictEqual(result.Count, 2);
    assert.deepStrictEqual(result.ListTagKeys, [TAG1, TAG2]);
});

test('scanDevice', () => {
    const result = scanned()('scanDevice');
    assert.strictEqual(result.ScanType, 0);
    assert.deepStrictEqual(Object.keys(result.TagList), [TAG1, TAG2]);
});

test('presentPassword', () => {
    const result = scanned()('presentPassword', { tagKey: TAG1, passwordNumber: 0, password: '0000000000000000' });
    assert.strictEqual(result.Code, 0);
    assert.strictEqual(result.Msg, 'OK');
});

test('writePassword', () => {
    const call = scanned();
    const result = call('writePassword', { passwordNumber: 2, password: '0123456789ABCDEF' });
    assert.deepStrictEqual([result.Code, result.Count, result.Data], [0, 2, [0, 0]]);
    assert.strictEqual(call('presentPassword', { tagKey: TAG2, passwordNumber: 2, password: '0123456789ABCDEF' }).Code, 0);
    assert.notStrictEqual(call('presentPassword', { tagKey: TAG2, passwordNumber: 2, password: '0000000000000000' }).Code, 0);
});

test('writeMultipleBlocks and readMultipleBlocks', () => {
    const call = scanned();
    const inData = [1, 2, 3, 4, 5, 6, 7, 8];
    assert.strictEqual(call('writeMultipleBlocks', { tagKey: TAG1, firstDataBlock: 5, noOfDataBlocks: 2, inData }).Code, 0);
    const result = call('readMultipleBlocks', { tagKey: TAG1, firstDataBlock: 4, noOfDataBlocks: 4 });
    assert.strictEqual(result.Code, 0);
    assert.deepStrictEqual(result.Data, [0, 0, 0, 0, ...inData, 0, 0, 0, 0]);
    assert.deepStrictEqual(call('readMultipleBlocks', { tagKey: TAG2, firstDataBlock: 5, noOfDataBlocks: 1 }).Data, [0, 0, 0, 0]);
});

test('transparentCommand', () => {
    const call = scanned();
    call('writeMultipleBlocks', { tagKey: TAG1, firstDataBlock: 9, noOfDataBlocks: 1, inData: [9, 8, 7, 6] });
    const result = transparent(call, [0x02, 0x20, 9]);
    assert.strictEqual(result.Code, 0);
    assert.deepStrictEqual([...result.Data], [0x00, 9, 8, 7, 6]);
});

test('error paths', () => {
    const call = reader([TAG1]);
    const scan = call('scan');
    assert.notStrictEqual(scan.Code, 0);
    assert.strictEqual(scan.Msg, 'The reader is not connected');
    assert.notStrictEqual(call('disConnect').Code, 0);
    assert.strictEqual(call('scanDevice').ScanType, -1);
    call('connect');
    call('scan');
    const wrong = call('presentPassword', { tagKey: TAG1, passwordNumber: 0, password: 'FFFFFFFFFFFFFFFF' });
    assert.notStrictEqual(wrong.Code, 0);
    assert.strictEqual(wrong.Msg, 'Wrong password');
    assert.deepStrictEqual([...transparent(call, [0x02, 0x2B]).Data], [0x01, 0x01]);
});
